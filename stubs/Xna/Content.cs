// Stand-in for XNA Framework 3.1: the content manager. There is no compiled content here: Load<T>
// caches by name and answers textures, fonts and effects with blank placeholders made in code, and a
// Model with a blank model (a root bone, no meshes) whose Tag is read from the placeholder file
// Content/<name>.xml, whose root element names the Tag's type (looked up in the loaded assemblies
// and read with XmlSerializer). An effect's declared parameters are read from Content/<name>.xml
// (<Effect><Parameter elements="N">Name</Parameter>...</Effect>, elements for arrays) when that file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager : IDisposable
    {
        IServiceProvider m_Services;
        Dictionary<string, object> m_Loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider services) : this(services, "") { }
        public ContentManager(IServiceProvider services, string root) { m_Services = services; RootDirectory = root; }
        public string RootDirectory { get; set; }
        public IServiceProvider ServiceProvider { get { return m_Services; } }

        GraphicsDevice Device
        {
            get
            {
                IGraphicsDeviceService s = m_Services == null ? null : (IGraphicsDeviceService)m_Services.GetService(typeof(IGraphicsDeviceService));
                return s == null ? null : s.GraphicsDevice;
            }
        }

        /// <summary>The placeholder file of an asset: Content/<name>.xml beside the program.</summary>
        public string PlaceholderPath(string assetName)
        {
            string rel = Path.Combine(RootDirectory ?? "", assetName.Replace('\\', '/')) + ".xml";
            return Path.Combine(AppContext.BaseDirectory, rel);
        }

        public virtual T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            object o;
            if (m_Loaded.TryGetValue(key, out o)) return (T)o;
            o = Create(typeof(T), assetName);
            m_Loaded[key] = o;
            return (T)o;
        }

        object Create(Type t, string name)
        {
            if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(Device, 1, 1) { Name = name };
            if (t == typeof(TextureCube)) return new TextureCube { Name = name };
            if (t == typeof(SpriteFont)) return new SpriteFont();
            if (t == typeof(Effect))
            {
                Dictionary<string, int> names = new Dictionary<string, int>();
                string file = PlaceholderPath(name);
                if (File.Exists(file))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    foreach (XmlElement n in doc.DocumentElement.SelectNodes("Parameter"))
                        names[n.InnerText.Trim()] = n.HasAttribute("elements") ? int.Parse(n.GetAttribute("elements")) : 0;
                }
                return new Effect(Device, names) { Name = name };
            }
            if (t == typeof(Model)) return new Model(ReadTag(name));
            throw new ContentLoadException("No placeholder for asset '" + name + "' of type " + t.Name);
        }

        object ReadTag(string name)
        {
            string file = PlaceholderPath(name);
            if (!File.Exists(file)) throw new ContentLoadException("Missing placeholder file " + file + " for model '" + name + "'");
            string root;
            using (XmlReader r = XmlReader.Create(file))
            {
                r.MoveToContent();
                root = r.LocalName;
            }
            Type tagType = FindType(root);
            if (tagType == null) throw new ContentLoadException("No type named '" + root + "' for the Tag of model '" + name + "'");
            using (FileStream fs = File.OpenRead(file))
                return new XmlSerializer(tagType).Deserialize(fs);
        }

        static Type FindType(string name)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types) if (t != null && t.Name == name && !t.IsAbstract) return t;
            }
            return null;
        }

        public virtual void Unload() { m_Loaded.Clear(); }
        public void Dispose() { Unload(); }
    }
}
