// Stand-in for the Unity engine: Shader (a named handle without shader code) and the global shader values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, float> _globalFloats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector4> _globalVectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, Texture> _globalTextures = new Dictionary<string, Texture>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>The shader of that name (one instance per name); null for a null or empty name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            // Any non-empty name gets a shader here, made on first request, whereas Unity's Find
            // returns null for a shader it cannot find.
            if (!_byName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                _byName[name] = shader;
            }
            return shader;
        }

        public bool isSupported
        {
            // Always true in this stub; in Unity it depends on whether the current graphics
            // hardware can run the shader.
            get { return true; }
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void WarmupAllShaders()
        {
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            _globalFloats[propertyName] = value;
        }

        public static float GetGlobalFloat(string propertyName)
        {
            float value;
            return _globalFloats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public static void SetGlobalVector(string propertyName, Vector4 vector)
        {
            _globalVectors[propertyName] = vector;
        }

        public static Vector4 GetGlobalVector(string propertyName)
        {
            Vector4 value;
            return _globalVectors.TryGetValue(propertyName, out value) ? value : new Vector4(0f, 0f, 0f, 0f);
        }

        public static void SetGlobalColor(string propertyName, Color color)
        {
            _globalVectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a);
        }

        public static Color GetGlobalColor(string propertyName)
        {
            Vector4 v;
            return _globalVectors.TryGetValue(propertyName, out v) ? new Color(v.x, v.y, v.z, v.w) : new Color(0f, 0f, 0f, 0f);
        }

        public static void SetGlobalTexture(string propertyName, Texture texture)
        {
            _globalTextures[propertyName] = texture;
        }

        public static Texture GetGlobalTexture(string propertyName)
        {
            Texture value;
            return _globalTextures.TryGetValue(propertyName, out value) ? value : null;
        }
    }
}
