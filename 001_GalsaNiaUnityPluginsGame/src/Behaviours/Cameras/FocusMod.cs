/*
 * Moves a transform from its pose when focus began toward a pose derived from the host's track,
 * zoomed toward the smoothed target and turned toward it by the pan fraction. Focus and Unfocus
 * capture the start pose and arm the mode, and Progress must then be called every frame while
 * Active. After the duration, a Focus keeps holding its pose and stays active. An Unfocus ends
 * once it reaches the plain track pose.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    using UnityEngine;

    public class FocusMod
    {
        private Transform _transform;
        private IFocusHost _host;
        private bool _active = false;
        private float _focusDuration;
        private float _focusTime;
        private Vector3 _startPos;
        private Quaternion _startRot;
        private float _zoom;
        private float _pan;
        private bool _endAfterDuration = false; // To implement UnfocusTime: end focus mode after reaching focus point instead of leaving it active

        public FocusMod(Transform trx, IFocusHost host)
        {
            _host = host;
            _transform = trx;
            _focusDuration = -1;
        }

        // Quintic smoothstep (smootherstep)
        private float SmoothStep(float min, float max, float value)
        {
            // Computes 6x⁵ − 15x⁴ + 10x³ on the clamped fraction: 0.25 gives about 0.104 and 0.5
            // gives 0.5.
            float x = Mathf.Clamp01((value - min) / (max - min));
            return x * x * x * (x * (6 * x - 15) + 10);
        }

        public void Focus(float zoom, float pan, float duration)
        {
            _startPos = _transform.position;
            _startRot = _transform.rotation;
            _zoom = zoom;
            _pan = pan;
            _focusDuration = duration;
            _focusTime = 0;
            _endAfterDuration = false;
            _active = true;
        }

        public void Unfocus(float duration)
        {
            _startPos = _transform.position;
            _startRot = _transform.rotation;
            // Zero zoom and pan make the target pose the track sample itself.
            _zoom = 0;
            _pan = 0;
            _focusDuration = duration;
            _focusTime = 0;
            _endAfterDuration = true;
            _active = true;
        }

        public bool Progress(float dt)
        {
            var targetPos = _host.GetFocusTargetPosition(smooth: true);
            float trackPos = _host.GetBestTrackPos(targetPos);
            Vector3 tPos;
            Quaternion tRot;
            _host.SampleTrack(trackPos, out tPos, out tRot);
            var trackForward = tRot * Vector3.forward;
            Vector3 vecToCenter = targetPos - tPos;
            // Zoom moves along the line from the track point to the target: 0 stays on the track,
            // 0.5 goes halfway and 1 reaches the target. focusDir points from the target to
            // focusPos, and pan slerps the track rotation toward that look rotation while keeping
            // the track's up.
            Vector3 focusPos = tPos + vecToCenter * _zoom;
            Vector3 focusDir = -(targetPos - focusPos);
            Quaternion focusRot = Quaternion.Slerp(tRot, Quaternion.LookRotation(focusDir, tRot * Vector3.up), _pan);

            _focusTime += dt;
            // Within the duration, the pose blends from the start pose by smootherstep. Afterwards
            // the computed pose is applied unblended, and the mode ends only for Unfocus. A zero
            // or negative duration skips the blend on the first call.
            if (_focusTime < _focusDuration)
            {
                float t = SmoothStep(0, _focusDuration, _focusTime);
                focusPos = Vector3.Lerp(_startPos, focusPos, t);
                focusRot = Quaternion.Slerp(_startRot, focusRot, t);
                _active = true;
            }
            else
            {
                _active = !_endAfterDuration;
            }
            _transform.rotation = focusRot;
            _transform.position = focusPos;
            return _active;
        }

        public bool Active { get { return _active; } }
    }
}
