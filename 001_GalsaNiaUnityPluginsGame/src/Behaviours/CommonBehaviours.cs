using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Scrolls the texture offset on all shared materials. Because the materials are shared, every
    /// renderer using them scrolls too.
    /// </summary>
    [AddComponentMenu("GalsaNia/Dynamic UV Matrix")]
    public class DynamicUVMatrix : MonoBehaviour
    {
	    public string TextureName = "_MainTex";
	    public Vector2 OffsetVelocity = new Vector2();
	
	    void Update () 
	    {
	        if(gameObject.renderer != null)
	        {
	            Material[] materials = renderer.sharedMaterials;

	            foreach(Material material in materials)
	            {
	                Vector2 scale = material.GetTextureScale(TextureName);
	                Vector2 offset = material.GetTextureOffset(TextureName);

	                offset += OffsetVelocity * Time.deltaTime;

	                // Wrapping by the tile scale keeps the offset from growing without bound.
	                // Negative velocities are not wrapped.
	                if (offset.x > scale.x)  offset.x -= scale.x;
	                if (offset.y > scale.y)  offset.y -= scale.y;

	                material.SetTextureOffset(TextureName, offset);
	            }
	        }
	    }
    }

    /// <summary>
    /// Scales the light and the flame tint with three octaves of Perlin noise. Their weights sum to
    /// 1, so the result ranges from Socket to Socket+Intensity.
    /// </summary>
    [AddComponentMenu("GalsaNia/Visual/Flicker")]
    internal class LightFlicker : MonoBehaviour
    {
        public GameObject Flame;
        public GameObject HaloLight;

        public float Speed = 1f;
        public float Intensity = 0.2f;
        public float Socket = 0.5f;

        float _base;
        Color _baseColor = Color.white;

        public void Start()
        {
            // The light's starting intensity is the base that every later frame multiplies.
            _base = gameObject.light.intensity;

            // Prepare color
            if (Flame != null && Flame.renderer != null)
            {
                // Using .material creates a per-object instance, so each flame flickers on its
                // own.
                _baseColor = Flame.renderer.material.GetColor("_TintColor");
            }
        }

        public void Update()
        {
            float at = Time.time * Speed;

            float t = 0;
            t += 0.55f * Mathf.PerlinNoise(at, 0f);
            t += 0.30f * Mathf.PerlinNoise(at * 2f, 0f);
            t += 0.15f * Mathf.PerlinNoise(at * 4f, 0f);

            float scale = Socket + Intensity * t;
            gameObject.light.intensity = _base * scale;

            if (Flame != null && Flame.renderer != null)
            {
                Flame.renderer.material.SetColor("_TintColor", new Color(
                    _baseColor.r * scale, _baseColor.g * scale, _baseColor.b * scale));

                // The texture's vertical tiling is the inverse of the brightness, so the flame
                // stretches taller as it brightens.
                Flame.renderer.material.mainTextureScale = new Vector2(1, 1f / scale);
            }
        }
    }

    /// <summary>
    /// Provides ability to remove [sub] objects only included for specified platform type.
    /// </summary>
    /// <example>
    /// A game build within Unity contain a model with a lightmap for tablet (optimized for performance), and a non-optimized mesh with more lightning options included. 
    /// Both of them are enclosed within a two sibling game objects named ProductionModel_Desktop and ProductionModel_Tablet wit attached PlatformTag component respectively.
    /// Only a model dedicated for a found platform will survive.
    /// </example>
    public class PlatformTag : MonoBehaviour {

        /// <summary>
        /// A platform type for which a game object should survive. If the platform type match the one found in run-time, other gameObjects will be outright removed.
        /// </summary>
        public PlatformTagType type;

        public void Awake()
        {
            // The whole object is removed during Awake when the platform does not match, before
            // other components start.
            if (!IsPlatformMatch(Application.platform))
            {
                DestroyImmediate(gameObject);
            }
        }

        public bool IsPlatformMatch(RuntimePlatform platform)
        {
            switch (type)
            {
                case PlatformTagType.Consoles:
                    switch(platform)
                    {
                        case RuntimePlatform.XBOX360:
                        case RuntimePlatform.PS3:
                            return true;
                        default: return false;
                    }
                case PlatformTagType.Standalone:
                    switch(platform)
                    {
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.OSXDashboardPlayer:
                        case RuntimePlatform.OSXPlayer:
                        case RuntimePlatform.LinuxPlayer:
                        case RuntimePlatform.OSXEditor:
                        case RuntimePlatform.WindowsEditor:
                            return true;
                        default: return false;
                    }
                // Unlisted tag types never match, so their objects are always removed.
                default: return false;
            }
        }
    }
}
