/*
 * Moves the camera's parent transform along a recorded track of keyframe poses, easing toward the
 * track position whose view best lines up with a smoothed focus target. Awake decodes the track
 * from TrackSource, and the SetComponent calls hook the managers' events. Each Update first chases
 * the target and eases _trackPosition toward the best position. It then either lets FocusMod pose
 * the parent for a zoom-and-pan focus, or samples the track at the eased position. Scene and shot
 * changes queue a skip, which snaps the target and track position on the next update that is not
 * focusing.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    using GalsaNia.UnityPlugins.Game.SceneChange;
    using GalsaNia.UnityPlugins.Game.SceneObjects;
    using GalsaNia.UnityPlugins.Game.Util;
    using UnityEngine;

    [RequireComponent(typeof(Camera)), AddComponentMenu("GalsaNia/Camera/Dolly Cam")]
    public class DollyCam :
        MonoBehaviour,
        IFocusHost,
        IApplicationComponentBehaviour<CameraManager>,
        IApplicationComponentBehaviour<SceneManager>,
        IApplicationComponentBehaviour<InputManager>
    {
        public bool DEBUG_TargetGizmo = false;
        public Transform _targetGizmo = null;
        public bool DEBUG_SmoothTargetGizmo = false;
        public Transform _smoothTargetGizmo = null;
        public TextAsset TrackSource;
        public float TrackLength;
        public int FrameCount;
        public int DEBUG_Frame = -1;

        private class Frame
        {
            public Quaternion Rotation = new Quaternion();
            public Vector3 Position = new Vector3();
        }

        List<Frame> _frames = new List<Frame>();

        public float DollySpeed = 2f;

        public float TargetDeadZone = 3.0f;
        public float TargetCapZone = 10.0f;
        public float TargetCapSpeed = 30.0f;
        /// <summary>
        /// Holds the smoothed focus target that the track position follows. The three zone settings
        /// are copied into it every frame.
        /// </summary>
        AngularZoneChase _target = new AngularZoneChase();

        /// <summary>
        /// Continuous track position in frame units: 2.3 means 30% of the way from frame 2 to frame
        /// 3.
        /// </summary>
        ContinuousFloat _trackPosition = new ContinuousFloat(0f, 1f);

        private CameraManager _cameraManager;
        private SceneManager _sceneManager;
        private InputManager _inputManager;

        public Vector3 TargetPosition
        {
            get
            {
                // A focus transform wins, then the CameraManager's default target, and with
                // neither the origin is used.
                if (_focusTarget != null)
                {
                    return _focusTarget.position;
                }
                else if (_cameraManager != null)
                {
                    return _cameraManager.GetDefaultCameraTarget();
                }
                return Vector3.zero;
            }
        }

        public Vector3 GetFocusTargetPosition(bool smooth)
        {
            return smooth ? _target.Value : TargetPosition;
        }

        public bool HasValidTarget
        {
            get
            {
                if (_focusTarget != null)
                {
                    return true;
                }

                // Without a focus transform, the target counts as valid only when both managers
                // are set and there is a current avatar.
                if (_sceneManager == null)
                {
                    return false;
                }

                if (_cameraManager == null)
                {
                    return false;
                }

                if (_cameraManager.CurrentAvatar == null)
                {
                    return false;
                }

                return true;
            }
        }

        public void Awake()
        {
            // FocusMod drives this camera's parent, so the camera must have a parent transform.
            _trxMod = new FocusMod(transform.parent, this);
            if (TrackSource != null)
            {
                try
                {
                    float pathLength = 0f;
                    // The track holds an Int16 name length and that many ASCII characters, an
                    // Int16 keyframe count, then six floats per keyframe. Positions are scaled by
                    // 0.01 with x negated, so a recorded (100, 50, 200) becomes (-1, 0.5, 2).
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(TrackSource.bytes), System.Text.Encoding.ASCII))
                    {
                        _frames.Clear();
                        var cameraNameLength = reader.ReadInt16();
                        string cameraName = new string(reader.ReadChars(cameraNameLength));

                        var keyframeCount = reader.ReadInt16();
                        for (int j = 0; j < keyframeCount; j++)
                        {
                            Frame frame = new Frame();
                            float x = (float)reader.ReadSingle() * 0.01f;
                            float y = (float)reader.ReadSingle() * 0.01f;
                            float z = (float)reader.ReadSingle() * 0.01f;
                            frame.Position = new Vector3(-x, y, z);

                            x = (float)reader.ReadSingle();
                            y = (float)reader.ReadSingle();
                            z = (float)reader.ReadSingle();
                            // Rotations are composed as Z, then Y, then X, with y and z negated
                            // alongside the negated x position.
                            frame.Rotation = Quaternion.Euler(0, 0, -z) * Quaternion.Euler(0, -y, 0) * Quaternion.Euler(x, 0, 0);
                            
                            if (_frames.Count > 0)
                            {
                                // Removing invalid key frames where there's nothing actually happening
                                float posDistance = Vector3.Distance(_frames.Last().Position, frame.Position);
                                float rotDistance = Quaternion.Angle(_frames.Last().Rotation, frame.Rotation);
                                // A keyframe is kept only if it moves at least 0.0001 units or
                                // turns at least 0.001 degrees from the last kept one. The path
                                // length weighs each degree as 0.2 units, so a step of 1 unit and
                                // 10 degrees adds 3.
                                if (posDistance < 0.0001f && rotDistance < 0.001f)
                                {
                                    continue;
                                }

                                pathLength += posDistance + 0.2f * rotDistance;
                            }

                            _frames.Add(frame);
                        }

                        // Fall back to the computed path length if none was set in the editor
                        if (TrackLength == 0f)
                        {
                            TrackLength = pathLength;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Frames read before a read error stay loaded.
                    Debug.LogError("Invalid DollyCam track data!");
                    Debug.LogException(ex);
                }
            }

            // Replaces any FrameCount set in the inspector with the number of kept keyframes.
            FrameCount = _frames.Count;
        }

        #region IApplicationComponentBehaviour methods
        public void SetComponent(CameraManager component)
        {
            _cameraManager = component;

            // Subscribes without a null check, so a manager must be passed; OnDestroy removes both
            // handlers.
            _cameraManager.TargetChanged += OnFocusTargetChanged;
            _cameraManager.ShotChanged += OnShotChanged;
        }

        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
            _sceneManager.SceneChangeComplete += OnSceneChanged;
        }

        public void SetComponent(InputManager component)
        {
            _inputManager = component;
        }

        public void OnDestroy()
        {
            if (_sceneManager != null)
            {
                _sceneManager.SceneChangeComplete -= OnSceneChanged;
            }

            if (_cameraManager != null)
            {
                _cameraManager.TargetChanged -= OnFocusTargetChanged;
                _cameraManager.ShotChanged -= OnShotChanged;
            }
        }
        #endregion

        public void Update()
        {
            // A DEBUG_Frame within range pins the parent to that raw keyframe and skips all
            // tracking and focus work.
            if (DEBUG_Frame >= 0 && DEBUG_Frame < _frames.Count)
            {
                SetFrame(DEBUG_Frame);
                return;
            }

            // The target is chased first because UpdateTrackPosition reads its smoothed value.
            UpdateTarget();

            UpdateTrackPosition();

            // Focus mode owns the pose and cancels any queued skip. Otherwise a queued skip snaps
            // once, and other frames apply the eased track position. With no valid target and no
            // focus, the parent keeps the pose UpdateTrackPosition gave it.
            if (_trxMod.Active)
            {
                _skipPending = false;
                _trxMod.Progress(Time.deltaTime);
            }
            else if (HasValidTarget)
            {
                if (_skipPending)
                {
                    SkipTween();
                    _skipPending = false;
                }
                else
                {
                    SetTweenFrame(_trackPosition.Value);
                }
            }

            #region Debug Gizmo Visualization
            // Debug markers are created once as primitives, then moved each frame to the smoothed
            // and the raw target.
            if (DEBUG_SmoothTargetGizmo)
            {
                if (_smoothTargetGizmo == null)
                {
                    var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    _smoothTargetGizmo = go.transform;
                    _smoothTargetGizmo.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                }
                _smoothTargetGizmo.position = _target.Value;
            }

            if (DEBUG_TargetGizmo)
            {
                if (_targetGizmo == null)
                {
                    var go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                    _targetGizmo = go.transform;
                    _targetGizmo.localScale = new Vector3(0.1f, 0.3f, 0.1f);
                }
                _targetGizmo.position = TargetPosition;
            }
            #endregion
        }

        private void UpdateTrackPosition()
        {
            var targetPos = _target.Value;

            Vector3 viewDir = transform.forward;
            float camToTargetBestTrackPos = GetBestTrackPos(targetPos) ;

            // The parent is moved here at once. Update overrides this pose whenever it focuses or
            // has a valid target.
            SetTweenFrame(camToTargetBestTrackPos);

            viewDir = transform.forward;

            if (TrackLength > 0f)
            {
                // The rate runs from 0.1 to 1.0 of the dolly speed as the gap grows relative to
                // TrackLength, times frames per unit of TrackLength. TrackLength 20, 40 frames,
                // DollySpeed 2 and a gap of 4 give (0.1 + 0.2) × 2 × 40 / 20 = 1.2.
                float trackDistance = 0.1f + System.Math.Min(0.9f, System.Math.Abs(_trackPosition.Value - camToTargetBestTrackPos) / TrackLength);
                float speed = trackDistance * GetDollySpeed() * _frames.Count / TrackLength;
                _trackPosition.Change(camToTargetBestTrackPos, Time.deltaTime, speed);
            }
            else
            {
                // Without a track length, the track position is held at frame 0.
                _trackPosition.Set(0f);
            }
        }

        private float GetDollySpeed()
        {
            // Tweak camera speed depending on input - keyboard and mouse or controller?
            if (_inputManager != null && _inputManager.IsController())
            {
                // Controller input moves the dolly 1.5 times as fast, so a DollySpeed of 2 becomes
                // 3.
                return DollySpeed * 1.5f;
            }
            else
            {
                return DollySpeed;
            }
        }

        private void UpdateTarget()
        {
            // Zone settings are copied every frame, so inspector changes take effect at once. The
            // viewer is the camera's own position.
            _target.DeadZone = TargetDeadZone;
            _target.CapZone = TargetCapZone;
            _target.CapSpeed = TargetCapSpeed;
            _target.Viewer = transform.position;
            _target.Chase(TargetPosition, Time.deltaTime);
        }

        private void SkipTween()
        {
            // Snaps the smoothed target and the track position straight to the current target and
            // applies that pose, so no easing is seen after a scene or shot change.
            if (HasValidTarget)
            {
                Debug.Log("[Dolly] Reset Focus Target due to SkipTween");

                ResetTarget();
                _trackPosition.Set(GetBestTrackPos(TargetPosition));
                SetTweenFrame(_trackPosition.Value);
            }
        }

        private void ResetTarget()
        {
            _target.Value = TargetPosition;
        }

        // Snaps the target to the camera's local view plane
        private Vector3 SnapTargetToViewAxis(Vector3 target)
        {
            Transform camParentTrx = transform.parent;
            Vector3 camPos = camParentTrx.position;
            Vector3 viewDir = transform.forward;
            Vector3 viewSnapPos = camPos + Vector3.Dot(target - camPos, viewDir) * viewDir;
            return viewSnapPos;
        }

        private void SetTweenFrame(float trackPos)
        {
            Vector3 tPos;
            Quaternion tRot;

            SampleTrack(trackPos, out tPos, out tRot);

            transform.parent.position = tPos;
            transform.parent.rotation = tRot;
        }

        private float GetTweenFactor(int index, Vector3 target)
        {
            // Projects the target onto the view rays of frames index and index+1, then returns
            // where the target falls along the line through those two points: 0 at the first, 1 at
            // the second. Points (0,0,0) and (2,0,0) with target (1.5,1,0) give 3 / 4 = 0.75.
            // Clamped indices at the track ends can yield the same point twice, which returns 0.5.
            Vector3 targetPoint = target;
            Vector3 projPoint = GetTargetOnRay(index, target);
            Vector3 nextProjPoint = GetTargetOnRay(index + 1, target);
            if (projPoint == nextProjPoint)
            {
                return 0.5f;
            }

            Vector3 toTarget = targetPoint - projPoint;
            Vector3 toNextFrame = nextProjPoint - projPoint;

            float tweenFactor = Vector3.Dot(toNextFrame, toTarget) / toNextFrame.sqrMagnitude;
            return tweenFactor;
        }

        // We interpolate between these frames to smoothly slide along the 3D path we sample
        public float GetBestTrackPos(Vector3 target)
        {
            // Returns the first segment whose factor lies in 0–1, as i plus that factor. When the
            // previous segment reports past its end and the next one before its start, the target
            // sits in a gap, and this segment's out-of-range factor is returned. Otherwise the
            // result is frame 0 or the last frame, whichever view ray passes closer to the target;
            // a single frame gives 0.
            int fi = _frames.Count - 1;
            for (int i = 0; i < fi; i++)
            {
                float tweenFactor = GetTweenFactor(i, target);
                if (tweenFactor >= 0 && tweenFactor <= 1)
                {
                    return i + tweenFactor;
                }

                // Extra check to clamp camera between the first or the last frame
                float backTweenFactor = GetTweenFactor(i - 1, target);
                float trustTweenFactor = GetTweenFactor(i + 1, target);

                if (backTweenFactor > 1 && trustTweenFactor < 0)
                {
                    return i + tweenFactor;
                }
            }

            Vector3 firstProj = GetTargetOnRay(0, target) - target;
            float firstProjDist = firstProj.magnitude;
            float lastProjDist = (GetTargetOnRay(fi, target) - target).magnitude;
            if (Math.Abs(firstProjDist) < Math.Abs(lastProjDist))
            {
                return 0f;
            }

            return fi;
        }

        private Frame GetFrame(int i)
        {
            // Clamps the index to the track, so -1 reads frame 0 and Count reads the last frame.
            // At least one frame must be loaded.
            i = Math.Max(0, Math.Min(i, _frames.Count - 1));
            return _frames[i];
        }

        private Vector3 GetTargetOnRay(int i, Vector3 target)
        {
            Frame frame = GetFrame(i);
            // The ray runs along the frame's back axis through its position, and the result is the
            // point on it nearest the target.
            Vector3 ray = frame.Rotation * Vector3.back;
            Vector3 rayToTarget = target - frame.Position;
            return frame.Position + Vector3.Dot(ray, rayToTarget) * ray;
        }

        private void SetFrame(int index)
        {
            var frame = _frames[index];
            var trx = this.transform.parent;
            trx.position = frame.Position;
            trx.rotation = frame.Rotation;
            // Besides the raw keyframe pose, the parent's scale is reset as well.
            trx.localScale = Vector3.one;
        }

        public void OnSceneChanged(SceneChangeRequest request, SceneChangeActions actions)
        {
            // The skip is queued only outside focus mode. Update applies it on the next frame that
            // has a valid target.
            if (!_trxMod.Active)
            {
                _skipPending = true;
            }
        }

        public void OnShotChanged(SceneCamera newShot)
        {
            if (!_trxMod.Active)
            {
                _skipPending = true;
            }
        }

        private bool _skipPending;

        FocusMod _trxMod;

        public Transform _focusTarget = null;

        private void SetTarget(SceneObjectBase target)
        {
            if (target == null)
            {
                // A null object clears the focus transform, so TargetPosition falls back to the
                // CameraManager default.
                _focusTarget = null;
            }
            else
            {
                _focusTarget = target.GetFocusTransform();
            }
        }

        void OnFocusTargetChanged(string targetName, float zoom, float pan, float duration)
        {
            SceneObjectBase target = _sceneManager.GetObject(targetName);
            SetTarget(target);
            Debug.Log("[Dolly] Focus Target Changed: " + targetName + " Zoom: " + zoom +
                " Pan: " + pan + " Duration: " + duration + " Valid: " + HasValidTarget);

            // With a valid target, the smoothed target and track position snap first, so FocusMod,
            // which reads the smoothed target, starts from the snapped value. Unfocus runs only
            // when no object was found and pan and zoom are both zero; any other call focuses.
            // Without a valid target, FocusMod keeps its state.
            if (HasValidTarget)
            {
                ResetTarget();
                _trackPosition.Set(GetBestTrackPos(TargetPosition));
                
                if (target == null && pan == 0f && zoom == 0f)
                {
                    // Unfocus triggered through lua, gradually fade it back to track
                    _trxMod.Unfocus(duration);
                }
                else
                { 
                    _trxMod.Focus(zoom, pan, duration);
                }
            }
        }

        public void SampleTrack(float trackPos, out Vector3 camPosition, out Quaternion camRotation)
        {
            // The integer part picks the frame and the fraction blends toward the next, so 2.3
            // gives 30% from frame 2 to 3. Below 0, truncation gives frame 0 with a negative
            // fraction, which Lerp and Slerp clamp to 0. Past the end, both indices clamp to the
            // last frame.
            float realTrackPos = trackPos;
            int truncTrackPos = (int)realTrackPos;
            float tweenFactor = realTrackPos - truncTrackPos;

            Frame targetFrame = GetFrame(truncTrackPos);
            Frame nextFrame = GetFrame(truncTrackPos + 1);

            camPosition = Vector3.Lerp(targetFrame.Position, nextFrame.Position, tweenFactor);
            camRotation = Quaternion.Slerp(targetFrame.Rotation, nextFrame.Rotation, tweenFactor);
        }
    }
}
