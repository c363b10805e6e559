// Stand-in for the graphics of XNA Framework 3.1 (Microsoft.Xna.Framework.Graphics): the device
// draws nothing and tells the Renderer stand-in what reaches the screen. Only the members the game
// calls, with the signatures it calls them with.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred, Immediate, BackToFront }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }
    public enum TextureAddressMode { Wrap }
    public enum PrimitiveType { LineStrip }
    public enum SurfaceFormat { Single }
    public enum DepthFormat { Depth24 }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        readonly SamplerState[] states = { new SamplerState() };

        public SamplerState this[int index] { get { return states[index]; } }
    }

    public class GraphicsDevice
    {
        RenderTarget2D renderTarget;

        public GraphicsDevice() { Renderer.ToScreen = true; }

        public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
        public RenderState RenderState { get; } = new RenderState();
        public SamplerStateCollection SamplerStates { get; } = new SamplerStateCollection();
        public VertexDeclaration VertexDeclaration { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public event EventHandler DeviceReset;

        internal void Reset()
        {
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        /// <summary>A render target takes what is drawn until null hands the screen back.</summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
            Renderer.ToScreen = renderTarget == null;
        }

        /// <summary>
        /// Clear does nothing in this stub, unlike XNA, which fills the current render target or
        /// the back buffer with the color.
        /// </summary>
        public void Clear(Color color) { }

        /// <summary>
        /// Nothing is drawn or recorded here, unlike XNA, which draws the given primitives, so
        /// lines drawn this way never appear in Renderer's frame lists.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) { }
    }

    public class Texture
    {
        internal Texture(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(string name) : base(name) { }
    }

    public class RenderTarget2D
    {
        readonly Texture2D texture = new Texture2D("render target");

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format) { }

        /// <summary>
        /// The texture holds no pixels, unlike XNA's, which carries what was drawn into the target.
        /// </summary>
        public Texture2D GetTexture() { return texture; }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format) { }
    }

    public class SpriteFont
    {
        readonly float size;

        internal SpriteFont(float size) { this.size = size; }

        /// <summary>Half the font size a character across, and its size a line down.</summary>
        public Vector2 MeasureString(string text)
        {
            // The size is a fixed estimate from the character count, unlike XNA, which adds each
            // glyph's width and uses the font's line spacing; at size 20, lines of 2 and 3
            // characters measure 3 × 10 = 30 across and 2 × 20 = 40 down.
            string[] lines = text.Split('\n');
            return new Vector2(lines.Max(l => l.Length) * size / 2, lines.Length * size);
        }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        /// <summary>
        /// Only the texture's name is used, and position, source, color, rotation, scale and depth
        /// are ignored, unlike XNA, which draws the sprite with them.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Renderer.Drawn(texture.Name);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Renderer.Drawn(texture.Name);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            Renderer.Drawn(text);
        }
    }

    public class EffectPool { }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name) { Name = name; }

        public string Name { get; private set; }
        public IEnumerable<EffectPass> Passes { get; } = new[] { new EffectPass() };
    }

    public class EffectParameter
    {
        public object Value { get; private set; }

        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(float value) { Value = value; }
        public void SetValue(Vector3 value) { Value = value; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
    }

    /// <summary>Answers null for a name the effect lacks, as XNA does.</summary>
    public class EffectCollection<T> where T : class
    {
        readonly Dictionary<string, T> items;

        internal EffectCollection(IEnumerable<string> names, Func<string, T> create)
        {
            items = names.Distinct().ToDictionary(n => n, create);
        }

        public T this[string name]
        {
            get
            {
                T item;
                items.TryGetValue(name, out item);
                return item;
            }
        }
    }

    public class Effect
    {
        internal Effect(IEnumerable<string> techniques, IEnumerable<string> parameters)
        {
            Techniques = new EffectCollection<EffectTechnique>(techniques, n => new EffectTechnique(n));
            Parameters = new EffectCollection<EffectParameter>(parameters, n => new EffectParameter());
            CurrentTechnique = Techniques[techniques.FirstOrDefault() ?? ""];
        }

        public EffectTechnique CurrentTechnique { get; set; }
        public EffectCollection<EffectTechnique> Techniques { get; private set; }
        public EffectCollection<EffectParameter> Parameters { get; private set; }

        public void Begin() { }
        public void End() { }
        public void CommitChanges() { }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) : base(new[] { "BasicEffect" }, new string[0]) { }

        public Texture2D Texture { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool VertexColorEnabled { get; set; }
    }

    public class ModelBone
    {
        public int Index { get; internal set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    /// <summary>A placeholder mesh: one part, drawn by name.</summary>
    public class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone)
        {
            Name = name;
            ParentBone = parentBone;
            MeshParts = new ReadOnlyCollection<ModelMeshPart>(new[] { new ModelMeshPart { Effect = new BasicEffect(null, null) } });
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public ReadOnlyCollection<ModelMeshPart> MeshParts { get; private set; }
        public IEnumerable<Effect> Effects { get { return MeshParts.Select(p => p.Effect).Distinct(); } }

        public void Draw() { Renderer.Drawn(Name); }
    }

    /// <summary>A placeholder model: one bone and one mesh named after the asset.</summary>
    public class Model
    {
        internal Model(string name)
        {
            Bones = new ReadOnlyCollection<ModelBone>(new[] { new ModelBone() });
            Meshes = new ReadOnlyCollection<ModelMesh>(new[] { new ModelMesh(name, Bones[0]) });
        }

        public ReadOnlyCollection<ModelBone> Bones { get; private set; }
        public ReadOnlyCollection<ModelMesh> Meshes { get; private set; }

        /// <summary>
        /// Every bone gets the identity matrix, unlike XNA, which combines each bone's transform
        /// with its parents'.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
                destinationBoneTransforms[i] = Matrix.Identity;
        }
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }

        public static readonly VertexElement[] VertexElements = new VertexElement[2];
    }
}
