// Stand-in for the content pipeline of XNA Framework 3.1 (Microsoft.Xna.Framework.Content): assets
// are plain files under the folder the game runs from, found by name and by the extension of
// their type, one object per asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        /// <summary>
        /// The service provider is ignored in this stub, whereas XNA gets its graphics device
        /// through it.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider) { RootDirectory = ""; }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            lock (loaded)
            {
                object asset;
                if (!loaded.TryGetValue(name, out asset))
                {
                    // Unlike XNA, which reads compiled .xnb files, this stub looks for the source
                    // file by its type's extension; for models, textures and sounds it only checks
                    // that the file exists, and the object it makes holds just the asset name.
                    string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, name) + Extension(typeof(T));
                    if (!File.Exists(path))
                        throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
                    asset = Read(typeof(T), name, path);
                    loaded[name] = asset;
                }
                return (T)asset;
            }
        }

        public void Unload()
        {
            lock (loaded)
                loaded.Clear();
        }

        static string Extension(Type type)
        {
            if (type == typeof(Texture2D)) return ".png";
            if (type == typeof(Model)) return ".obj";
            if (type == typeof(Effect)) return ".fx";
            if (type == typeof(SpriteFont)) return ".spritefont";
            if (type == typeof(SoundEffect) || type == typeof(Song)) return ".wav";
            throw new ContentLoadException("No reader for " + type.Name);
        }

        static object Read(Type type, string name, string path)
        {
            if (type == typeof(Model))
                return new Model(name);
            if (type == typeof(Effect))
            {
                // Techniques and the top-level parameters of the HLSL source.
                string source = File.ReadAllText(path);
                List<string> techniques = new List<string>();
                foreach (Match m in Regex.Matches(source, @"^technique\s+(\w+)", RegexOptions.Multiline))
                    techniques.Add(m.Groups[1].Value);
                List<string> parameters = new List<string>();
                foreach (Match m in Regex.Matches(source, @"^(?:float[234]?(?:x4)?|texture|bool|int)\s+(\w+)\s*[;:=]", RegexOptions.Multiline))
                    parameters.Add(m.Groups[1].Value);
                return new Effect(techniques, parameters);
            }
            if (type == typeof(SpriteFont))
                return new SpriteFont(float.Parse(XDocument.Load(path).Root.Element("Asset").Element("Size").Value));
            if (type == typeof(SoundEffect))
                return new SoundEffect(name);
            if (type == typeof(Song))
                return new Song(name);
            return new Texture2D(name);
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public static class StorageContainer
    {
        /// <summary>The folder the game runs from.</summary>
        public static string TitleLocation { get { return AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar); } }
    }
}
