/*
 * Wraps a Unity Animator and feeds its parameters each frame from a few high-level inputs: target
 * speed, walk or stand-turn angle, gesture, posture, focus target and the Speaking flag. Callers
 * assign Animator first, since every member dereferences it and the setter also runs Init. After
 * that they set inputs and call Update once per frame, which writes gestures, postures, speed,
 * direction, look-at, speech intensity and idle weight shift in that order. Speech intensity and
 * weight shift are self-driven random blends that roll new targets on timers and ease from the
 * previous value. State queries read layer 0's current state by full path name.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    ////////////////////////////////////
    // DEPRECATED - BOUT2 introduced a new System of facading
    // any motion controlling behaviour by rooting any Behaviour
    // under the Character Root. Instead of manipulating the mecanim
    // directly, a Required type component can be attached to the 
    // Character Root which will control animationSpeed, gestures etc.
    // pp.

    // this motion controller handles direct access to mecanim like
    // the character entities is supposed to use. it adds serveral
    // parameters and calculations to the animator feed
    [Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
    public class MecanimFacade
    {

        /// <summary>
        /// UpdateGestures maps each value to one of three Animator bools, and at most one of them
        /// is true at a time; None clears all three.
        /// </summary>
        public enum Gestures
        {
            None,
            Nod,
            Nay,
            Shrug
        }

        /// <summary>
        /// UpdatePostures writes a bool for five of these values; Default and CarryTowel have no
        /// bool of their own, but any value other than Default turns layer 3 on.
        /// </summary>
        public enum Postures
        {
            Default,
            CarryAxe,
            CarryPipe,
            CarryMatch,
            CarryTorch,
            CarryFlashlight,
            CarryTowel,
        }


        /// <summary>
        /// UpdateDirection compares this against the absolute value of _direction while moving;
        /// above it, TurnAround is raised and MoveDir is damped toward 0.
        /// </summary>
        public float TurnAroundThreshold = 180f; // a threshold in degrees at which to turn around to zero if angle  (0-180, 180)
        /// <summary>
        /// StopDir and MoveDir receive _direction * (1 + gradient), so with 0.5 a direction of 0.4
        /// becomes 0.6; StartDir gets the unscaled value.
        /// </summary>
        public float MoveUndersteerGradient = 0.5f; // linear gradient of understeering the character when turning
        /// <summary>
        /// Damp time passed to Animator.SetFloat for MoveDir; at its default of 0 the value is
        /// applied without damping.
        /// </summary>
        public float MoveDirDamping;
        /// <summary>
        /// Base damp time for the Speed parameter: doubled to 0.4 s when accelerating and halved to
        /// 0.1 s when decelerating.
        /// </summary>
        public float SpeedDamping = 0.2f;
        /// <summary>
        /// Rate per second at which the focus blend moves; with 1 a full blend in or out takes one
        /// second.
        /// </summary>
        public float FocusBlendScale = 1;
        /// <summary>
        /// Passed to InterruptMatchTarget once stopping has finished, choosing whether the root
        /// snaps to the match target.
        /// </summary>
        public bool ForcePreciseMatch = true;
        /// <summary>
        /// While true, UpdateSpeachIntensity rolls nonzero speech intensities; when false, any
        /// nonzero target is replaced by 0 on the next update.
        /// </summary>
        public bool Speaking = false;
        private Gestures _gesture = 0;
        private Postures _posture = 0;

        private Animator _animator;
        private float _currentSpeed;
        private float _targetSpeed;

        /// <summary>
        /// _nextIdleRoll counts down to the next roll, and _idleTime is the time since the last
        /// roll or fade. The value blends from _idleVariationOld to _idleVariation over
        /// _idleBlendDuration and is held for _idleDuration before fading back to 0.
        /// </summary>
        private float _nextIdleRoll = 0.5f;
        private float _idleTime;
        private float _idleVariationOld = 0.5f;
        private float _idleVariation = 0.5f;
        private float _idleDuration = 0.5f;
        private float _idleBlendDuration = 0.6f;

        /// <summary>
        /// Same pattern as the speech fields, for the IdleVariation parameter: _weightDistDamping
        /// is the blend time and _weightShiftDuration the hold time.
        /// </summary>
        private float _weightTime;
        private float _weightDist;
        private float _weightDistOld;
        private float _nextWeightDistRoll;
        private float _weightDistDamping = 0.5f;
        private float _weightBlendDuration = 1.2f;
        private float _weightShiftDuration;

        /// <summary>
        /// _focusTime is the linear blend progress in 0..1, and _focusWeight is its eased value as
        /// sent to SetLookAtWeight.
        /// </summary>
        private Vector3 _focusTarget = Vector3.zero;
        private bool _hasFocus;
        private float _focusTime;
        private float _focusWeight;
        /// <summary>
        /// WalkAngle stores the wrapped angle divided by π, so π/2 radians is kept as 0.5.
        /// </summary>
        private float _direction; // direction in -1 ... 1 range for left and right

        public Gestures Gesture
        {
            get { return _gesture; }
            set { _gesture = value; }
        }
        public Postures Posture
        {
            get { return _posture; }
            set { _posture = value; }
        }

        /// <summary>
        /// Assigning runs Init, which forces layer 1 to full weight.
        /// </summary>
        public Animator Animator
        {
            get { return _animator; }
            set { _animator = value; Init(); }
        }

        /// <summary>
        /// The getter returns the Animator's Speed value as read during the last UpdateSpeed, not
        /// the target; the setter goes through SetTargetSpeed.
        /// </summary>
        public float Speed
        {
            get { return _currentSpeed; }
            set { SetTargetSpeed(value); }
        }

        /// <summary>
        /// Root-motion speed in units per second: the frame's root displacement divided by
        /// Time.deltaTime, so 0.05 over 0.02 s gives 2.5. Displacements of 0.01 or less report 0.
        /// </summary>
        public float MotionPerFrame
        {
            get 
            {
                var delta = _animator.deltaPosition;
                if (delta.magnitude > 0.01)
                    return _animator.deltaPosition.magnitude/Time.deltaTime;
                return 0;
            }
        }
        
        ///////////////////////////////////////////
        /// Speed handling
        private void SetTargetSpeed(float targetSpeed)
        {
            // Only in the Move state is the full value kept; elsewhere it is capped at 0.3, so 1.0
            // requested from Idle is stored as 0.3 until Speed is set again while in Move.
            if (IsStateActive("Base Layer.Move"))
                _targetSpeed = targetSpeed;
            else
            {
                _targetSpeed = Math.Min(targetSpeed, 0.3f);
            }
        }

        ///////////////////////////////////////////
        /// Initialization
        private void Init()
        {
            // Layer index 1 is fixed here and must match the animator controller's layer order.
            _animator.SetLayerWeight(1, 1);
        }

        /////////////////////////////////////////// 
        /// States

        public bool IsIdle { get { return (_targetSpeed == 0) && (IsStateActive("Base Layer.Idle")) && (!_animator.GetBool("StandTurn")); } } 
        /// <summary>
        /// On top of IsIdle, this requires both random blends to be near neutral, below 0.1.
        /// </summary>
        public bool IsIdleStrict { get { return IsIdle && (_animator.GetFloat("IdleVariation") < 0.1) && (_animator.GetFloat("SpeachIntensity") < 0.1); } } 
        public bool IsStandTurning { get { return IsStateActive("Base Layer.StandTurn") || _animator.GetBool("StandTurn"); } }
        public bool IsStopping { get { return IsStateActive("Base Layer.Stop Left Foot") || IsStateActive("Base Layer.Stop Right Foot"); } } 
        /// <summary>
        /// Each foot check is a window of normalized state time starting at the given time; in Move
        /// the left-foot window is 0 to 0.2 and the right-foot window is 0.5 to 0.55.
        /// </summary>
        public bool IsLeftFootDown { get { return IsStateTime("Base Layer.Move", 0f, 0.2f) || IsStateTime("Base Layer.StandTurn", 0f, 0.05f) || IsStateTime("Base Layer.Start Walk RightA", 0.5f, 0.05f) || IsStateTime("Base Layer.Start Walk RightB", 0.5f, 0.05f); } } 
        public bool IsRightFootDown { get { return IsStateTime("Base Layer.Move", 0.5f, 0.05f) || IsStateTime("Base Layer.StandTurn", 0.5f, 0.05f) || IsStateTime("Base Layer.Start Walk LeftA", 0.5f, 0.05f) || IsStateTime("Base Layer.Start Walk LeftB", 0.5f, 0.05f); } } 

        private bool IsStateActive(string stateName)
        {
            return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        /// <summary>
        /// The modulo keeps only the fractional part, so a looping state matches the window on
        /// every cycle; for example 2.53 becomes 0.53, which falls in [0.5, 0.55).
        /// </summary>
        private bool IsStateTime(string stateName, float time, float precision = 0.05f)
        {
            if (IsStateActive(stateName))
            {
                var normTime = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime%1;
                return ((normTime >= time) && (normTime < time + precision));
            } 
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cancels any match target without completing it, zeroes speed and direction, and pushes
        /// them at once through Update so the parameters reflect the reset in the same frame.
        /// </summary>
        public void Reset()
        {
            _animator.InterruptMatchTarget(false);
            _targetSpeed = 0;
            _direction = 0;
            Update();
        }

        ///////////////////////////////////////////
        /// Internal Update
        public void Update()
        {
            // UpdateSpeed runs before UpdateDirection, so the Speed that UpdateDirection reads is
            // this frame's Animator value.
            UpdateGestures();
            UpdatePostures();
            UpdateSpeed();
            UpdateDirection();
            UpdateFocus();
            UpdateSpeachIntensity();
            UpdateWeightShift();
        }

        /// <summary>
        /// Smoothstep easing 3t²−2t³: t=0 gives from, t=0.5 the midpoint, and t=1 gives to.
        /// </summary>
        private float cubicInOut(float from, float to, float t)
        {
            return from + (to - from) * (-2 * t * t * t + 3 * t * t);
        }

        /// <summary>
        /// With s=1−t and p=2s³−3s², p runs from −1 at t=0 to 0 at t=1, so 1−p² rises from 0 to 1.
        /// At t=0.5, p=−0.5 gives 0.75: the curve is steep early and flat at the end.
        /// </summary>
        private float fastInSmoothOut(float from, float to, float t)
        {
            t = 1 - t;
            var t_pow = 2 * t *t * t - 3 * t * t;
            return from + (to - from) * (1 - t_pow * t_pow);
        }

        private void UpdateSpeachIntensity()
        {
            _nextIdleRoll -= Time.deltaTime;
            _idleTime += Time.deltaTime;
            // A new target is rolled when the timer expires, or immediately when Speaking is off
            // but a nonzero target remains, so speech fades out right after Speaking is cleared.
            if (_nextIdleRoll < 0 || (!Speaking && (_idleVariation != 0)))
            {
                _idleTime = 0;
                // The blend starts from the Animator's current value, so a new roll never jumps.
                _idleVariationOld = _animator.GetFloat("SpeachIntensity");
                if (Speaking)
                {
                    // While speaking, the magnitude is between 0.75 and 1 and the sign is chosen
                    // at random.
                    _idleVariation = UnityEngine.Random.Range(0.75f, 1f);
                    if (UnityEngine.Random.value > 0.5)
                        _idleVariation *= -1;
                }
                else
                    _idleVariation = 0;
                _idleDuration = UnityEngine.Random.Range(1.5f, 2.5f);
                _nextIdleRoll = UnityEngine.Random.Range(3f, 5f);
            }
            // After holding for _idleDuration, the value fades from the reached target back to 0.
            if (_idleTime > _idleDuration)
            {
                _idleTime = 0;
                _idleVariationOld = _idleVariation;
                _idleVariation = 0;
            }
            // With the 0.6 s blend, an _idleTime of 0.3 gives t=0.5 and the eased midpoint.
            var t = Mathf.Clamp01(_idleTime / _idleBlendDuration);
            _animator.SetFloat("SpeachIntensity", cubicInOut(_idleVariationOld, _idleVariation, t));
        }

        private void UpdateWeightShift()
        {
            _weightTime += Time.deltaTime;
            // The roll countdown only advances while IsIdle, so new weight shifts start only while
            // standing idle.
            if (IsIdle)
                _nextWeightDistRoll -= Time.deltaTime;
            else
                _nextIdleRoll = 5;
            if (_nextWeightDistRoll < 0)
            {
                _weightDistOld = _animator.GetFloat("IdleVariation");
                _weightDist = UnityEngine.Random.Range(-1f, 1f);
                // Sign times square root pushes values away from zero: 0.25 becomes 0.5, and −0.04
                // becomes −0.2.
                _weightDist = Mathf.Sign(_weightDist)*Mathf.Sqrt(Mathf.Abs(_weightDist));
                // Blend time grows with the distance to travel: going from 0 to 1 gives 1.2 × 1.5
                // = 1.8 s, and no change gives 0.6 s.
                _weightDistDamping = _weightBlendDuration * (0.5f + Mathf.Abs(_weightDistOld-_weightDist));
                _weightShiftDuration = UnityEngine.Random.Range(3f, 5f);
                _nextWeightDistRoll = UnityEngine.Random.Range(6f, 10f);
                _weightTime = 0;
            }
            // After the shift duration, the weight returns to neutral using the same blend time.
            if (_weightTime > _weightShiftDuration)
            {
                _weightTime = 0;
                _weightDistOld = _weightDist;
                _weightDist = 0;
            }
            var t = Mathf.Clamp01(_weightTime / _weightDistDamping);
            _animator.SetFloat("IdleVariation", fastInSmoothOut(_weightDistOld, _weightDist, t));
        }

        private void UpdateGestures()
        {
            _animator.SetBool("Gesture_Nod", _gesture == Gestures.Nod);
            _animator.SetBool("Gesture_Nay", _gesture == Gestures.Nay);
            _animator.SetBool("Gesture_Shrug", _gesture == Gestures.Shrug);
        }

        private void UpdatePostures()
        {
            _animator.SetBool("Posture_CarryTorch", _posture == Postures.CarryTorch);
            _animator.SetBool("Posture_CarryMatch", _posture == Postures.CarryMatch);
            _animator.SetBool("Posture_CarryPipe", _posture == Postures.CarryPipe);
            _animator.SetBool("Posture_CarryAxe", _posture == Postures.CarryAxe);
            _animator.SetBool("Posture_CarryFlashlight", _posture == Postures.CarryFlashlight);
            // Layer 3 is on at full weight for every posture other than Default.
            var hasCarryableObject = _posture != Postures.Default;
            _animator.SetLayerWeight(3, hasCarryableObject ? 1 : 0);
        }

        public float FocusWeight { get { return _focusWeight; } }

        /// <summary>
        /// Only raises a flag and stores the position; the blend itself happens in UpdateFocus.
        /// </summary>
        public void SetFocusTarget(Vector3 targetPos)
        {
            _focusTarget = targetPos;
            _hasFocus = true;
        }

        public void ClearFocusTarget()
        {
            _hasFocus = false;
        }

        private void UpdateFocus()
        {
            if (_hasFocus)
            {
                // Progress moves up while focused and down otherwise, clamped to 0..1. The look-at
                // position is only written while a target is set.
                _focusTime = Mathf.Clamp01(_focusTime + Time.deltaTime * FocusBlendScale);
                _animator.SetLookAtPosition(_focusTarget);
            }
            else
            {
                _focusTime = Mathf.Clamp01(_focusTime - Time.deltaTime * FocusBlendScale);
            }
            _focusWeight = fastInSmoothOut(0f, 1f, _focusTime);
            // Arguments are weight, body 0.1, head 0.65, eyes 0 and clamp 0.45.
            _animator.SetLookAtWeight(Mathf.Clamp01(_focusWeight), 0.1f, 0.65f, 0.0f, 0.45f);
        }

        private void UpdateDirection()
        {
            var direction = _direction * (1 + MoveUndersteerGradient);

            // StopDir is only refreshed while the target speed is zero.
            if (_targetSpeed == 0)
            {
                _animator.SetFloat("StopDir", direction);
            }

            if (IsStateActive("Base Layer.Idle"))
            {
                _animator.SetFloat("StartDir", _direction);
            }

            // StandTurn acts as a one-shot request: it is cleared as soon as the StandTurn state
            // is active.
            if (IsStateActive("Base Layer.StandTurn"))
            {
                _animator.SetBool("StandTurn", false);
            }

            // Steering only applies above 0.2 speed in Move; in every other case MoveDir is damped
            // toward 0.
            if (Speed > 0.2 && IsStateActive("Base Layer.Move"))
            {
                var absoluteTurnAroundThreshold = TurnAroundThreshold;
                if ( Mathf.Abs(_direction) > absoluteTurnAroundThreshold )
                {
                    _animator.SetBool("TurnAround", true);
                    _animator.SetFloat("MoveDir", 0f, MoveDirDamping, Time.deltaTime);
                }
                else
                {
                    _animator.SetBool("TurnAround", false);
                    _animator.SetFloat("MoveDir", direction, MoveDirDamping, Time.deltaTime);
                }
            }
            else
            {
                _animator.SetFloat("MoveDir", 0f, MoveDirDamping, Time.deltaTime);
            }
        }

        private void UpdateSpeed()
        {
            var targetSpeed = _targetSpeed;
            // While turning around, speed is capped at 0.4.
            if (_animator.GetBool("TurnAround"))
            {
                targetSpeed = Mathf.Min(targetSpeed, 0.4f);
            }
            _currentSpeed = _animator.GetFloat("Speed");
            // The damping choice compares the uncapped target with the current value, so a capped
            // turn-around still uses the acceleration damping when the target is above current.
            if (_targetSpeed > _currentSpeed)
            {
                _animator.SetFloat("Speed", targetSpeed, 2*SpeedDamping, Time.deltaTime);
            }
            else
            {
                _animator.SetFloat("Speed", targetSpeed, 0.5f*SpeedDamping, Time.deltaTime);
            }
        }

        /// <summary>
        /// Returns _direction times π in radians. The setter wraps into [−π, π] and normalizes, so
        /// 3π/2 becomes −π/2 and is stored as −0.5.
        /// </summary>
        public float WalkAngle { get { return _direction * (float)Math.PI; }
            set { _direction = ClampDirection(value); }
        }

        /// <summary>
        /// The getter returns the stored walk direction. The setter leaves _direction untouched and
        /// only raises StandTurn and writes StandTurnDir.
        /// </summary>
        public float StandTurnAngle
        {
            get { return _direction * (float)Math.PI; }
            set
            {
                _animator.SetBool("StandTurn", true);
                _animator.SetFloat("StandTurnDir", ClampDirection(value));
            }
        }

        /// <summary>
        /// Adds or subtracts 2π until the angle is within [−π, π], then divides by π; for example 7
        /// rad becomes 0.717 and then 0.228.
        /// </summary>
        private float ClampDirection(float value)
        {
            var direction = value;
            for (; direction <  -(float)Math.PI; direction += 2 * (float)Math.PI) {}
            for (; direction >  (float)Math.PI; direction -= 2 * (float)Math.PI) {}
            return direction / (float)Math.PI;
        }


        /// <summary>
        /// Returns 1 in Idle, the state's normalized time in the stop or stand-turn states, and 0
        /// in any other state.
        /// </summary>
        public float StoppingProgress
        {
            get 
            {
                var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.IsName ("Base Layer.Idle")) 
                {
                    return 1f;
                }
                else if (stateInfo.IsName ("Base Layer.Stop Left Foot") || stateInfo.IsName ("Base Layer.Stop Right Foot")) 
                {
                    return stateInfo.normalizedTime;
                } 
                else if (stateInfo.IsName ("Base Layer.StandTurn")) 
                {
                    return stateInfo.normalizedTime;
                }
                return 0;
            }
        }

        /// <summary>
        /// While progress is strictly between 0 and 1, asks the Animator to match the root to the
        /// target, with an end time of progress^1.75 (0.5 gives about 0.297). Once Idle reports 1
        /// and matching is still running, it interrupts the match.
        /// </summary>
        internal void MatchTarget(Vector3 position, Quaternion rotation, MatchTargetWeightMask matchTargetWeightMask)
        {
            var stoppingProgress = StoppingProgress;

            if ( stoppingProgress > 0f && stoppingProgress < 1f)
            {
                _animator.MatchTarget(position, rotation, AvatarTarget.Root, matchTargetWeightMask, Mathf.Pow(stoppingProgress,1.75f));
            } else if (stoppingProgress >= 1f && _animator.isMatchingTarget)
            {
                _animator.InterruptMatchTarget(ForcePreciseMatch);
            }

        }

        /// <summary>
        /// Copies the Animator's computed root pose onto its transform.
        /// </summary>
        internal void ApplyDelta()
        {
            _animator.transform.position = _animator.rootPosition;
            _animator.transform.rotation = _animator.rootRotation;
        }
    }
}
