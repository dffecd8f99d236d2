/*
 * Asset holding post-processing parameters, grouped by field prefix into global fog (GF_), fog
 * height (GFH_), color curves (CC_), bloom (BLM_) and ambient occlusion (AO_), each group with its
 * own on/off flag. It also holds a shadow distance and an UpdateRequired flag that starts true,
 * and it has no logic of its own.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX
{
    public class PostFxSettings : ScriptableObject
    {
        public bool UpdateRequired = true;

        public bool SmoothLightbeams;
        public bool GlobalFog = true;
        public Color GF_Color = Color.white;
        public float GF_StartDistance = 50;
        public float GF_Falloff = 1;
        public float GF_Density = 0.01f;
        public bool GF_FogHeight = false;
        public float GFH_Scale = 100;
        public float GFH_Height = 0;
        public Color GFH_ColorFloor = Color.black;

        public bool ColorCurves = true;
        /// <summary>
        /// Each curve defaults to keyframes (0,0) and (1,1) with tangents of 1, a straight line on
        /// which every input maps to itself.
        /// </summary>
        public AnimationCurve CC_luminanceChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public AnimationCurve CC_redChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public AnimationCurve CC_greenChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public AnimationCurve CC_blueChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public float CC_saturation = 1;
        public float CC_exposure = 1;
        public bool BLM_Debug;

        public bool Bloom = true;
        public Color BLM_Filter = new Color(0.6f, 0.6f, 0.6f, 0.2f);
        public float BLM_KernelSize = 1.0f;
        public float BLM_Intensity = 5;

        public bool AmbientOcclusion = true;
        public int AO_Downsampling = 2;
        public float AO_Radius = 0.4f;
        public float AO_MinZ = 0.01f;
        public float AO_OcclusionIntensity = 1.5f;
        public float AO_OcclusionAttenuation = 1;
        public Color AO_Color = Color.black;
        public Texture2D AO_RandomTexture;

        public float DefaultShadowDistance;
    }
}
