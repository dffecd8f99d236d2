// Stand-in for the Unity engine: Material (keeps its shader and property values for read-back, renders nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Property values live in per-kind dictionaries keyed by name, with no shader to define or
    /// default them. A getter returns the stored value or a fixed default (white, zero, null, unit
    /// scale), and the copy constructor fills all five stores from the source, sharing its Texture
    /// references.
    /// </summary>
    public class Material : Object
    {
        // Colors and vectors share one store, as in Unity (a color property reads back as a vector).
        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        /// <summary>A copy of source: shader, name and every property value.</summary>
        public Material(Material source)
        {
            if (source == null)
            {
                name = "";
                return;
            }
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, Vector4> pair in source._vectors)
            {
                _vectors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, float> pair in source._floats)
            {
                _floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Texture> pair in source._textures)
            {
                _textures[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Vector2> pair in source._offsets)
            {
                _offsets[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Vector2> pair in source._scales)
            {
                _scales[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }

        /// <summary>The "_Color" property.</summary>
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>The "_MainTex" property.</summary>
        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public void SetColor(string propertyName, Color color)
        {
            _vectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a);
        }

        /// <summary>A color never set reads back white (the usual shader default).</summary>
        public Color GetColor(string propertyName)
        {
            Vector4 v;
            if (_vectors.TryGetValue(propertyName, out v))
            {
                return new Color(v.x, v.y, v.z, v.w);
            }
            return new Color(1f, 1f, 1f, 1f);
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            _vectors[propertyName] = vector;
        }

        public Vector4 GetVector(string propertyName)
        {
            Vector4 v;
            return _vectors.TryGetValue(propertyName, out v) ? v : new Vector4(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string propertyName, float value)
        {
            _floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float value;
            // An unset name gives 0 here, whereas Unity reads the default that the shader declares
            // for that property.
            return _floats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            _textures[propertyName] = texture;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture texture;
            return _textures.TryGetValue(propertyName, out texture) ? texture : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            _offsets[propertyName] = offset;
        }

        /// <summary>(0, 0) until set.</summary>
        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 value;
            return _offsets.TryGetValue(propertyName, out value) ? value : new Vector2(0f, 0f);
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            _scales[propertyName] = scale;
        }

        /// <summary>(1, 1) until set.</summary>
        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 value;
            return _scales.TryGetValue(propertyName, out value) ? value : new Vector2(1f, 1f);
        }

        /// <summary>Nothing is drawn; every pass is available.</summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
