using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Goal
{
    /// <summary>
    /// Shadow map of the directional light. Every frame it is fitted to what the camera sees: the
    /// corners of the camera's view frustum, seen along the light's direction, bound an
    /// orthographic projection. The scene's depth from the light is drawn into the map, which the
    /// Lambert effect compares against.
    /// </summary>
    class ShadowMap
    {
        const int SIZE = 1024;

        GraphicsDevice device;
        RenderTarget2D renderTarget;
        DepthStencilBuffer depthBuffer;
        DepthStencilBuffer oldDepthBuffer;
        Effect depthEffect;

        public ShadowMap(GraphicsDevice device, ContentManager content)
        {
            this.device = device;
            renderTarget = new RenderTarget2D(device, SIZE, SIZE, 1, SurfaceFormat.Single);
            depthBuffer = new DepthStencilBuffer(device, SIZE, SIZE, DepthFormat.Depth24);
            depthEffect = content.Load<Effect>(@"Effects\Depth");

            // Light clip space (-1..1, y up) to texture coordinates (0..1, v down), sampling texel
            // centres.
            float offset = 0.5f + 0.5f / SIZE;
            TextureScaleBiasMatrix = new Matrix(
                0.5f, 0.0f, 0.0f, 0.0f,
                0.0f, -0.5f, 0.0f, 0.0f,
                0.0f, 0.0f, 1.0f, 0.0f,
                offset, offset, 0.0f, 1.0f);
        }

        public float DepthBias { get; set; }

        public float TexelSize
        {
            get { return 1.0f / SIZE; }
        }

        public Matrix LightViewProjectionMatrix { get; private set; }

        public Matrix TextureScaleBiasMatrix { get; private set; }

        public Texture2D ShadowMapTexture { get; private set; }

        public void Update(Vector3 lightDirection, Matrix cameraViewProjection)
        {
            Matrix lightView = Matrix.CreateLookAt(Vector3.Zero, lightDirection, Vector3.Up);

            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            foreach (Vector3 corner in new BoundingFrustum(cameraViewProjection).GetCorners())
            {
                Vector3 c = Vector3.Transform(corner, lightView);
                min = Vector3.Min(min, c);
                max = Vector3.Max(max, c);
            }

            // The light looks down its -Z axis, so the nearest corner has the largest Z.
            LightViewProjectionMatrix = lightView * Matrix.CreateOrthographicOffCenter(min.X, max.X, min.Y, max.Y, -max.Z, -min.Z);
        }

        public void Begin(GraphicsDevice device)
        {
            device.SetRenderTarget(0, renderTarget);
            oldDepthBuffer = device.DepthStencilBuffer;
            device.DepthStencilBuffer = depthBuffer;
            device.Clear(Color.White);
        }

        public void Draw(ref Model model, ref Matrix world, ref Matrix[] boneTransforms)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                depthEffect.Parameters["world"].SetValue(boneTransforms[mesh.ParentBone.Index] * world);
                depthEffect.Parameters["lightViewProjection"].SetValue(LightViewProjectionMatrix);

                Effect[] effects = new Effect[mesh.MeshParts.Count];
                for (int i = 0; i < effects.Length; i++)
                {
                    effects[i] = mesh.MeshParts[i].Effect;
                    mesh.MeshParts[i].Effect = depthEffect;
                }
                mesh.Draw();
                for (int i = 0; i < effects.Length; i++)
                    mesh.MeshParts[i].Effect = effects[i];
            }
        }

        public void End()
        {
            device.SetRenderTarget(0, null);
            device.DepthStencilBuffer = oldDepthBuffer;
            ShadowMapTexture = renderTarget.GetTexture();
        }
    }
}
