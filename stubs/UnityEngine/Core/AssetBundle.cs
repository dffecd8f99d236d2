// Stand-in for the Unity engine: AssetBundle and AssetBundleRequest, read from a folder or a zip file.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A bundle on disk is a folder, or a zip file, holding assets by the same file conventions
    /// as Resources (see Resources.cs); an asset is found by its path inside the bundle or by its
    /// file name alone. CreateFromFile(path) takes: a folder at path; a zip file at path; or the
    /// folder of the same name without the extension ("speech.data" or "x.unity3d" -> "speech/",
    /// "x/"), so a small marker file can satisfy File.Exists checks. Anything else gives null.
    /// mainAsset is the asset named in a ".main" text file in the bundle, else the asset named
    /// like the bundle itself.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private AssetStore m_Store;
        private readonly string m_BaseName;

        private AssetBundle(AssetStore store, string baseName)
        {
            m_Store = store;
            m_BaseName = baseName;
            name = baseName;
        }

        public static AssetBundle CreateFromFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                string bare = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path));
                if (Directory.Exists(path))
                {
                    return new AssetBundle(new AssetStore(path, true), Path.GetFileName(path.TrimEnd('/', '\\')));
                }
                if (File.Exists(path) && IsZip(path))
                {
                    return new AssetBundle(AssetStore.FromZip(path), Path.GetFileNameWithoutExtension(path));
                }
                if (bare != path && Directory.Exists(bare))
                {
                    return new AssetBundle(new AssetStore(bare, true), Path.GetFileName(bare));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read the asset bundle '" + path + "': " + e.Message);
            }
            return null;
        }

        private static bool IsZip(string path)
        {
            using (FileStream f = File.OpenRead(path))
            {
                return f.ReadByte() == 'P' && f.ReadByte() == 'K' && f.ReadByte() == 3 && f.ReadByte() == 4;
            }
        }

        public Object mainAsset
        {
            get
            {
                if (m_Store == null)
                {
                    return null;
                }
                foreach (string file in m_Store.Files())
                {
                    if (Path.GetFileName(file) == ".main")
                    {
                        string main = System.Text.Encoding.UTF8.GetString(m_Store.ReadBytes(file)).Trim('\uFEFF', ' ', '\r', '\n', '\t');
                        return Load(main);
                    }
                }
                return Load(m_BaseName);
            }
        }

        public bool Contains(string name)
        {
            return m_Store != null && m_Store.Contains(name);
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            if (m_Store == null)
            {
                Debug.LogError("The AssetBundle '" + this.name + "' has been unloaded.");
                return null;
            }
            return m_Store.Load(name, type);
        }

        /// <summary>The asset is read at once; the request is done at the start of the next frame.</summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest(Load(name, type));
        }

        /// <summary>With true, every object loaded from the bundle is destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Store != null && unloadAllLoadedObjects)
            {
                foreach (Object o in m_Store.Loaded)
                {
                    if (o != null)
                    {
                        SceneRegistry.DestroyNow(o);
                    }
                }
            }
            if (m_Store != null)
            {
                m_Store.ClearCache();
            }
            m_Store = null;
            m_Destroyed = true;
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        private readonly Object m_Asset;

        internal AssetBundleRequest(Object asset)
            : base(null)
        {
            m_Asset = asset;
        }

        public Object asset
        {
            get { return m_Asset; }
        }
    }
}
