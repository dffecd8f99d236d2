/*
 * Each frame, it sets the attached AudioSource's volume from the angle between the current
 * camera's forward direction and the direction to this object, scaled by the sound manager's
 * effect volume. The angle is scaled to the range 0 to 1, where 0 is straight ahead and 1 is
 * directly behind. With a VolumeMap curve, the curve gives the factor; without one, the factor is
 * the base volume times the scaled angle.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    [AddComponentMenu("GalsaNia/Audio/Lateral Fade")]
    public class LateralFade : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>, IApplicationComponentBehaviour<SoundManager>
    {
        private CameraManager _camMgr;
        private SoundManager _sndMgr;

        public AnimationCurve VolumeMap;
        public float _baseVolume = 0;
        public bool debugLog = false;

        public void SetComponent(CameraManager component)
        {
            _camMgr = component;
        }

        public void SetComponent(SoundManager component)
        {
            _sndMgr = component;
        }

        public void Awake()
        {
            // A base volume of zero or less is replaced by the AudioSource's volume at Awake, so
            // the inspector value only counts when it is positive.
            if (_baseVolume <= 0)
            {
                _baseVolume = audio.volume;
            }
        }

        public void Update()
        {
            // Nothing changes until both managers have been provided and a current camera exists.
            if (_sndMgr != null && _camMgr != null && _camMgr.CurrentCamera != null)
            {
                var camT = _camMgr.CurrentCamera.Camera.transform;
                var forward = camT.forward;

                var camDir = (transform.position - camT.position).normalized;

                var angle = Vector3.Angle(forward, camDir);

                // An object at 90° gives 0.5. Without a curve, a base volume of 0.8 and an effect
                // volume of 1 give 0.4.
                float relAngle = angle/180f;

                if (VolumeMap != null)
                {
                    if (debugLog)
                        Debug.Log("VolumeMap(" + relAngle + ") = " + audio.volume);
                    
                    audio.volume = VolumeMap.Evaluate(relAngle) * _sndMgr.GetEffectVolume(true);
                }
                else
                {
                    audio.volume = _baseVolume * relAngle * _sndMgr.GetEffectVolume(true);
                    if (debugLog)
                        Debug.Log("Volume(" + relAngle + ") = " + audio.volume);
                }
            }
        }
    }
}
