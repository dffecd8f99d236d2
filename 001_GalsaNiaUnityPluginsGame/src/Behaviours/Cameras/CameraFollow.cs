/*
 * Turns the camera so the avatar character stays inside a focus area of the screen. Start takes
 * the focus area from the first FollowRegionItem whose aspect range matches the screen, and
 * SetComponent supplies the avatar's transform from the SceneManager. Each Update maps the target
 * to 0–1 screen coordinates with y pointing down. When the target is past a side of the area, the
 * camera yaws around world up or pitches around its own right axis. The step grows with how far
 * past the edge the target is. In the editor, OnGUI can draw the area as a translucent overlay.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [RequireComponent(typeof (Camera))]
    [AddComponentMenu("GalsaNia/Camera/Follow")]
    public class CameraFollow : MonoBehaviour, IApplicationComponentBehaviour<SceneManager>
    {
        public enum AspectRatio
        {
            AR_4x3,
            AR_16x10,
            AR_16x9
        }

        [System.Serializable]
        public class FollowRegionItem
        {
            public AspectRatio minAspect;
            public AspectRatio maxAspect;

            public RelativeRect focusArea;

            /// <summary>
            /// Equal bounds require an exact match with the rounded ratio. Otherwise the range is
            /// [min − 0.001, max). For a 1920×1080 screen (1.78), a 16:9–16:9 item matches, but a
            /// 4:3–16:9 item does not, because 1.78 is not below 1.78.
            /// </summary>
            public bool Matches(float targetAr)
            {
                var minAr = GetAr(minAspect);
                var maxAr = GetAr(maxAspect);

                if(minAr == maxAr) return targetAr == minAr;

                var verg = 0.001f;

                return targetAr + verg > minAr && targetAr < maxAr;
            }

            /// <summary>
            /// Ratios are rounded to two places like the screen ratio in Start: 4:3 gives 1.33,
            /// 16:10 gives 1.6 and 16:9 gives 1.78. Only a value outside the three enum members
            /// reaches the throw.
            /// </summary>
            private float GetAr(AspectRatio aspect)
            {
                switch (aspect)
                {
                    case AspectRatio.AR_4x3:
                        return (float) System.Math.Round(4/(double) 3, 2);
                    case AspectRatio.AR_16x10:
                        return (float) System.Math.Round(16/(double) 10, 2);
                    case AspectRatio.AR_16x9:
                        return (float) System.Math.Round(16/(double) 9, 2);
                }
                throw new System.ArgumentException("Invalid Aspect Ratio");
            }
        }

        public float speed = 1.0f;
        public List<FollowRegionItem> resolutions;

        public bool showDebug = false;

        private RelativeRect _focusArea;
        private Transform _focusTarget;
        private SceneManager _sceneManager;
        private Texture2D focusAreaOverlay;

        public void Start()
        {
            // The overlay is never drawn in a built player.
            if(!Application.isEditor)
            {
                showDebug = false;
            }

            var ar = (float)System.Math.Round((Screen.width / (float)Screen.height), 2);

            var matchesRes = resolutions.Find(item => item.Matches(ar));
            // Without a match, _focusArea stays null, and Update and OnGUI do nothing.
            if(matchesRes != null)
            {
                _focusArea = matchesRes.focusArea;
            }
        }

        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
            _focusTarget = _sceneManager.GetAvatarCharacter().GameObject.transform;
        }

        public void OnGUI()
        {
            if(showDebug)
            {
                if (_focusArea != null)
                {
                    if (focusAreaOverlay == null)
                    {
                        // A 1×1 half-transparent green texture is created once and stretched over
                        // the area on every call.
                        focusAreaOverlay = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                        focusAreaOverlay.SetPixel(0, 0, new Color(0, 0.75f, 0, 0.5f));
                        focusAreaOverlay.Apply();
                    }

                    // Desenar pixel verde na area focada
                    UnityEngine.GUI.DrawTexture(_focusArea, focusAreaOverlay);
                }
            }
        }

        public void Update()
        {
            if (camera.enabled && _focusArea != null && _focusTarget != null)
            {
                var relativeTarget = GetRelativeScreenPosition();

                // GetRelative against the screen edge gives 0 at the area border and 1 at the
                // edge. With LeftPos 0.2 and target x 0.1, this gives 0.5.
                if (_focusArea.left > 0 && relativeTarget.x < _focusArea.LeftPos) transform.Rotate(Vector3.up, -GetNeededRotation(_focusArea.left, GetRelative(relativeTarget.x, _focusArea.LeftPos, 0)), Space.World);
                if (_focusArea.right > 0 && relativeTarget.x > _focusArea.RightPos) transform.Rotate(Vector3.up, GetNeededRotation(_focusArea.right, GetRelative(relativeTarget.x, _focusArea.RightPos, 1.0f)), Space.World);

                if (_focusArea.top > 0 && relativeTarget.y < _focusArea.TopPos) transform.Rotate(Vector3.right, -GetNeededRotation(_focusArea.top, GetRelative(relativeTarget.y, _focusArea.TopPos, 0)), Space.Self);
                if (_focusArea.bottom > 0 && relativeTarget.y > _focusArea.BottomPos) transform.Rotate(Vector3.right, GetNeededRotation(_focusArea.bottom, GetRelative(relativeTarget.y, _focusArea.BottomPos, 1.0f)), Space.Self);
            }
        }

        /// <summary>
        /// Rotation in degrees is field of view × region share × eased depth × speed × frame time.
        /// For example, 60 × 0.2 × 0.5 × 1 × 0.02 gives 0.12° this frame.
        /// </summary>
        private float GetNeededRotation(float regionRel, float positionRel)
        {
            var thetta = camera.fieldOfView * regionRel;

            return thetta * Ease(positionRel) * speed * Time.deltaTime;
        }

        private Vector2 GetRelativeScreenPosition()
        {
            var w2sp = camera.WorldToScreenPoint(_focusTarget.position);
            // Screen y is flipped so that 0 is the top, matching TopPos and BottomPos.
            return new Vector2(w2sp.x / Screen.width, (Screen.height - w2sp.y) / Screen.height);
        }

        /// <summary>
        /// y = max(0.5 + 4 * (x-0.5)^3, 0.05)
        /// </summary>
        /// <param name="x"></param>
        private float Ease(float x)
        {
            // x = 0 gives 0.05 (the floor), x = 0.75 gives 0.5625 and x = 1 gives 1. The turn is
            // gentle near the area border and strongest at the screen edge.
            var ease = 0.5 + (x - 0.5) * (x - 0.5) * (x - 0.5) * 4.0;
            return Mathf.Max((float)ease, 0.05f);
        }

        /// <summary>
        /// Normiert die Koordinaten auf den Wert 0-1 für die jeweiligen Achsen
        /// Somit kann für jeden Bildschirmaufloesung genau prozentual gerechnet werden und nicht nach absolutenwerten
        /// </summary>
        private float GetRelative(float value, float min, float max)
        {
            return (value - min)/(max - min);
        }
    }
}
