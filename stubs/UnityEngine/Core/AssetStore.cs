// Stand-in for the Unity engine: reads assets from a folder or a zip file by the per-type file conventions (see Resources.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class AssetStore
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".xml", ".csv", ".txa", ".bytes", ".json" };
        private static readonly string[] s_AllExtensions = { ".prefab", ".asset", ".png", ".wav", ".txt", ".xml", ".csv", ".txa", ".bytes", ".json" };
        private static readonly Assembly s_Engine = typeof(Object).Assembly;

        private readonly string m_Folder;
        private readonly Dictionary<string, byte[]> m_Entries;
        private readonly bool m_MatchBareName;
        private Dictionary<string, string> m_Index;
        private readonly Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();
        private readonly HashSet<string> m_Loading = new HashSet<string>();
        internal readonly List<Object> Loaded = new List<Object>();

        /// <param name="matchBareName">Bundles also find an asset by its file name alone, wherever it lies.</param>
        internal AssetStore(string folder, bool matchBareName)
        {
            m_Folder = folder;
            m_MatchBareName = matchBareName;
        }

        private AssetStore(Dictionary<string, byte[]> entries)
        {
            m_Entries = entries;
            m_MatchBareName = true;
        }

        internal static AssetStore FromZip(string file)
        {
            var entries = new Dictionary<string, byte[]>();
            using (ZipArchive zip = ZipFile.OpenRead(file))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }
                    using (Stream s = entry.Open())
                    {
                        var buffer = new MemoryStream();
                        s.CopyTo(buffer);
                        entries[entry.FullName.Replace('\\', '/')] = buffer.ToArray();
                    }
                }
            }
            return new AssetStore(entries);
        }

        internal string Root
        {
            get { return m_Folder; }
        }

        internal void ClearCache()
        {
            m_Cache.Clear();
            Loaded.Clear();
        }

        /// <summary>The asset at path (no extension) read as the type asked; null when missing or of another type.</summary>
        internal Object Load(string path, Type type)
        {
            if (path == null)
            {
                return null;
            }
            type = type ?? typeof(Object);
            string file = FindFile(path.Replace('\\', '/').Trim('/'), Extensions(type));
            if (file == null)
            {
                return null;
            }
            string key = file.ToLowerInvariant();
            if (m_Cache.TryGetValue(key, out Object cached) && cached != null && Match(cached, type) != null)
            {
                return Match(cached, type);
            }
            if (!m_Loading.Add(key))
            {
                return null;
            }
            try
            {
                Object obj = Read(file, type);
                if (obj == null)
                {
                    return null;
                }
                MarkPersistent(obj);
                if (cached == null)
                {
                    m_Cache[key] = obj;
                }
                Loaded.Add(obj);
                return Match(obj, type);
            }
            finally
            {
                m_Loading.Remove(key);
            }
        }

        // The object if it is of the type; a prefab gives its root's component of a component type.
        private static Object Match(Object obj, Type type)
        {
            if (type.IsInstanceOfType(obj))
            {
                return obj;
            }
            GameObject go = obj as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        internal bool Contains(string path)
        {
            return FindFile(path.Replace('\\', '/').Trim('/'), s_AllExtensions) != null;
        }

        /// <summary>The relative file paths of the store (for a bundle's main asset).</summary>
        internal IEnumerable<string> Files()
        {
            EnsureIndex(false);
            return m_Index.Values;
        }

        internal byte[] ReadBytes(string file)
        {
            return m_Entries != null ? m_Entries[file] : File.ReadAllBytes(Path.Combine(m_Folder, file));
        }

        private static void MarkPersistent(Object obj)
        {
            obj.m_IsPersistent = true;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                var all = new List<GameObject>();
                SceneRegistry.Collect(go, all);
                foreach (GameObject g in all)
                {
                    g.m_IsPersistent = true;
                    foreach (Component c in g.m_Components)
                    {
                        c.m_IsPersistent = true;
                    }
                }
            }
        }

        private Object Read(string file, Type type)
        {
            Object obj;
            try
            {
                obj = Create(Path.GetExtension(file).ToLowerInvariant(), ReadBytes(file), type);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not read asset '" + file + "': " + e.Message);
                return null;
            }
            if (obj != null && !(obj is GameObject))
            {
                obj.name = Path.GetFileNameWithoutExtension(file);
            }
            return obj;
        }

        private static string[] Extensions(Type type)
        {
            if (type == typeof(Object))
            {
                return s_AllExtensions;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                return new[] { ".prefab" };
            }
            if (type == typeof(TextAsset))
            {
                return s_TextExtensions;
            }
            Type texture2D = s_Engine.GetType("UnityEngine.Texture2D");
            if (texture2D != null && type.IsAssignableFrom(texture2D))
            {
                return new[] { ".png" };
            }
            if (type.FullName == "UnityEngine.AudioClip")
            {
                return new[] { ".wav" };
            }
            return new[] { ".asset" };
        }

        private Object Create(string ext, byte[] data, Type type)
        {
            switch (ext)
            {
                case ".prefab":
                    return JsonAssets.BuildPrefab(data, this);
                case ".asset":
                    return JsonAssets.ReadAsset(data, type, this);
                case ".png":
                    int width, height;
                    if (!PngFile.ReadSize(data, out width, out height))
                    {
                        throw new InvalidDataException("not a PNG file");
                    }
                    return (Object)Activator.CreateInstance(s_Engine.GetType("UnityEngine.Texture2D"), width, height);
                case ".wav":
                    return ReadWav(data);
                default:
                    return new TextAsset { m_Bytes = data };
            }
        }

        // A silent clip of the length given by the WAV header, made through the media holder's factory.
        private static Object ReadWav(byte[] data)
        {
            int channels = 1, rate = 44100, bits = 16, size = 0;
            for (int at = 12; at + 8 <= data.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, at, 4);
                int length = BitConverter.ToInt32(data, at + 4);
                if (id == "fmt " && at + 24 <= data.Length)
                {
                    channels = BitConverter.ToInt16(data, at + 10);
                    rate = BitConverter.ToInt32(data, at + 12);
                    bits = BitConverter.ToInt16(data, at + 22);
                }
                else if (id == "data")
                {
                    size = Math.Min(length, data.Length - at - 8);
                }
                at += 8 + length + (length & 1);
            }
            float seconds = rate > 0 && channels > 0 && bits > 0 ? (float)size / (channels * (bits / 8)) / rate : 0f;
            Type clip = s_Engine.GetType("UnityEngine.AudioClip");
            MethodInfo create = clip == null ? null : clip.GetMethod("CreateBlank", new[] { typeof(string), typeof(float), typeof(int), typeof(int) });
            if (create == null)
            {
                Debug.LogWarning("AudioClip.CreateBlank is missing: the sound is not loaded.");
                return null;
            }
            return (Object)create.Invoke(null, new object[] { "", seconds, rate, channels });
        }

        private string FindFile(string path, string[] extensions)
        {
            if (m_Folder != null)
            {
                foreach (string ext in extensions)
                {
                    if (File.Exists(Path.Combine(m_Folder, path + ext)))
                    {
                        return path + ext;
                    }
                }
            }
            for (int attempt = 0; attempt < 2; attempt++)
            {
                EnsureIndex(attempt == 1);
                foreach (string ext in extensions)
                {
                    if (m_Index.TryGetValue((path + ext).ToLowerInvariant(), out string file))
                    {
                        return file;
                    }
                }
                if (m_Folder == null)
                {
                    break;
                }
            }
            return null;
        }

        // Case-insensitive index of the files (and, for bundles, of their bare names); a folder is read again on a miss.
        private void EnsureIndex(bool rebuild)
        {
            if (m_Index != null && !rebuild)
            {
                return;
            }
            var index = new Dictionary<string, string>();
            IEnumerable<string> files = m_Entries != null ? m_Entries.Keys : ListFolder();
            foreach (string file in files)
            {
                if (m_MatchBareName)
                {
                    index[Path.GetFileName(file).ToLowerInvariant()] = file;
                }
            }
            foreach (string file in files)
            {
                index[file.ToLowerInvariant()] = file;
            }
            m_Index = index;
        }

        private IEnumerable<string> ListFolder()
        {
            var files = new List<string>();
            if (Directory.Exists(m_Folder))
            {
                foreach (string full in Directory.EnumerateFiles(m_Folder, "*", SearchOption.AllDirectories))
                {
                    files.Add(Path.GetRelativePath(m_Folder, full).Replace('\\', '/'));
                }
            }
            return files;
        }
    }
}
