/*
 * Drives an Animator from an IMecaDriver through a motion state machine with the states Idle,
 * Walk, StandTurn, TurnAround, Stop and PlayAnimation. Each Update reads the driver's requests,
 * may change state, eases the smoothed direction and speed toward per-state targets, and writes
 * them to the Animator floats "Dir" and "Speed". Some states also slide the animator's transform
 * toward a match position and rotation. Special clips play through a fresh
 * AnimatorOverrideController built over the controller captured when Animator was set, with the
 * new clip in "SpecialA" and the previous one in "SpecialB" for a cross-fade.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class SimpleMecaWrapper : IMecaWrapper
    {
        /// <summary>
        /// Scales the driver's MoveAngle when walking; a ratio of 1 maps ±180° to a Dir of ±1.
        /// </summary>
        private float _steerRatio = 1f;
        private float _stepRatio = 8.0f;
        /// <summary>
        /// When false, Idle gives way to a requested animation only at the end of the idle state's
        /// cycle; see CanLeaveIdle.
        /// </summary>
        private bool _idleIsAbortable = true;

        /// <summary>
        /// Passed as the third argument of _dir.Change in the walking and turning states; Idle and
        /// Stop use the two-argument form.
        /// </summary>
        public float TurnDirChangePerSecond = 5f;

        private MotionState _state = MotionState.Idle;

        /// <summary>
        /// Smoothed values written to the Animator as "Speed" and "Dir" at the end of every Update
        /// that gets past the early returns.
        /// </summary>
        private ContinuousFloat _speed = new ContinuousFloat(0, 2);
        private ContinuousFloat _dir = new ContinuousFloat(0, 4);

        /// <summary>
        /// Gets or sets the steer ratio.
        /// </summary>
        /// <value>
        /// The steer ratio.
        /// </value>
        public float SteerRatio
        {
            get { return _steerRatio; }
            set { _steerRatio = value; }
        }

        /// <summary>
        /// Gets or sets the step ratio.
        /// </summary>
        /// <value>
        /// The step ratio.
        /// </value>
        public float StepRatio
        {
            get { return _stepRatio; }
            set { _stepRatio = value; }
        }

        public bool IdleIsAbortable
        {
            get { return _idleIsAbortable; }
            set { _idleIsAbortable = value; }
        }

        private Animator _animator;

        /// <summary>
        /// Clip currently mapped to "SpecialA"; the next PlayClip moves it to "SpecialB" to fade
        /// out from.
        /// </summary>
        private AnimationClip _currentClip = null;

        /// <summary>
        /// Captured when Animator is assigned. Every override built in PlayClip wraps this
        /// controller rather than the override currently in use.
        /// </summary>
        private RuntimeAnimatorController _controller;

        public Animator Animator
        {
            get { return _animator; }
            set
            {
                // Only a different Animator re-captures its controller, so reassigning the same
                // one keeps _controller.
                if (_animator != value)
                {
                    _animator = value;
                    Init();
                }
            }
        }

        private void Init()
        {
            _controller = _animator != null ? _animator.runtimeAnimatorController : null;
        }

        public void Destroy()
        {
            _animator = null;
            _currentClip = null;
            _controller = null;
        }

        public MotionState MotionState
        {
            set { _state = value; }
            get { return _state; }
        }

        /// <summary>
        /// Updates the state machine.
        /// </summary>
        /// <param name="driver"></param>
        public void Update(IMecaDriver driver)
        {
            float deltaTime = Time.deltaTime;

            // A zero delta time, as when paused, leaves both the state and the Animator floats
            // untouched.
            if (deltaTime == 0)
                return;

            if (_animator == null)
                return;

            // Idle checks requests in priority order: stand turn, walk, step, then animation. With
            // none requested, Dir and Speed ease to 0.
            if (_state == MotionState.Idle)
            {
                if (driver.IsStandTurnRequested())
                {
                    _state = MotionState.StandTurn;
                }
                else if (driver.IsWalkRequested())
                {
                    _state = MotionState.Walk;
                }
                else if (driver.IsStepRequested())
                {
                    // A step request stays in Idle and only nudges the transform toward the match
                    // target, moving 0.1 units per second and turning 30° per second.
                    Vector3? targetPosition;
                    Quaternion? targetRotation;
                    if (driver.IsMatchRequired(out targetPosition, out targetRotation))
                    {
                        Transform transform = _animator.gameObject.transform;

                        if (targetPosition != null)
                        {
                            // move a bit noticeably towards target.
                            float distance = Vector3.Distance(transform.position, (Vector3) targetPosition);
                            if (!Mathf.Approximately(distance, 0))
                            {
                                transform.position = Vector3.MoveTowards(transform.position, (Vector3)targetPosition,
                                                                         deltaTime*.1f);
                            }
                        }

                        if (targetRotation != null)
                        {
                            // rotate 30° per second.
                            float dAngle = Quaternion.Angle(transform.rotation, (Quaternion)targetRotation);
                            if (!Mathf.Approximately(dAngle, 0))
                            {
                                transform.rotation = Quaternion.RotateTowards(
                                    transform.rotation,
                                    (Quaternion)targetRotation,
                                    deltaTime*30);
                            }
                        }
                    }
                }
                else if (driver.IsAnimationRequested() && CanLeaveIdle(deltaTime))
                {
                    // An animation starts only when CanLeaveIdle allows it. Otherwise this frame
                    // falls through to easing Dir and Speed to 0, and the request is checked again
                    // next frame.
                    _state = MotionState.PlayAnimation;
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    _dir.Change(0, deltaTime);
                    _speed.Change(0, deltaTime);
                }
            }
            else if (_state == MotionState.Walk)
            {
                if (driver.IsStopRequested())
                {
                    _state = MotionState.Stop;
                }
                else if (driver.IsTurnAroundRequested())
                {
                    _state = MotionState.TurnAround;
                }
                else
                {
                    // The Dir target is the steer ratio times the angle over 180: MoveAngle 90
                    // with ratio 1 gives 0.5.
                    _dir.Change((_steerRatio*driver.MoveAngle)/180f, deltaTime, TurnDirChangePerSecond);
                    _speed.Change(driver.MoveSpeed, deltaTime);
                }
            }
            else if (_state == MotionState.StandTurn)
            {
                // Above 30° the turn uses a full Dir of ±1. Between 10° and 30°, Dir is
                // 6×angle/180, so 20° gives 0.67 and 30° gives 1, and the two bands meet. At 10°
                // or less the turn ends in Idle. Speed stays at 0 throughout.
                if (System.Math.Abs(driver.MoveAngle) > 30f)
                {
                    float lSign = Mathf.Sign(driver.MoveAngle);
                    _dir.Change(lSign, deltaTime, TurnDirChangePerSecond);
                    _speed.Change(0, deltaTime);
                }
                else if (System.Math.Abs(driver.MoveAngle) > 10f)
                {
                    _dir.Change(6*driver.MoveAngle/180, deltaTime, TurnDirChangePerSecond);
                    _speed.Change(0, deltaTime);
                }
                else
                {
                    _state = MotionState.Idle;
                }
            }
            else if (_state == MotionState.TurnAround)
            {
                // Above 60° the character turns in place with Dir ±1. Between 25° and 60°, Dir is
                // 3×angle/180 (60° gives 1) while speed follows the driver. At 25° or less it
                // resumes Walk.
                if (System.Math.Abs(driver.MoveAngle) > 60f)
                {
                    float lSign = Mathf.Sign(driver.MoveAngle);
                    _dir.Change(lSign, deltaTime, TurnDirChangePerSecond);
                    _speed.Change(0, deltaTime);
                }
                else if (System.Math.Abs(driver.MoveAngle) > 25f)
                {
                    _dir.Change(3*driver.MoveAngle/180, deltaTime, TurnDirChangePerSecond);
                    _speed.Change(driver.MoveSpeed, deltaTime);
                }
                else
                {
                    _state = MotionState.Walk;
                }
            }
            else if (_state == MotionState.Stop)
            {
                _dir.Change(0, deltaTime);
                _speed.Change(0, deltaTime);

                Vector3? stepTarget;
                Quaternion? order;

                // A match position in Stop slides the transform at 0.5 units per second.
                // MoveTowards lands exactly on the target once a step covers the remaining
                // distance, which lets the exact zero check end in Idle. Without a position
                // target, Idle follows once Speed has eased below 0.001.
                if (driver.IsMatchRequired(out stepTarget, out order) && stepTarget != null)
                {
                    Transform transform = _animator.gameObject.transform;

                    // move a bit noticeably towards target.
                    float distance = Vector3.Distance(transform.position, (Vector3) stepTarget);

                    if (distance == 0)
                    {
                        _state = MotionState.Idle;
                    }
                    else
                    {
                        transform.position = Vector3.MoveTowards(transform.position, (Vector3) stepTarget,
                                                                 deltaTime*.5f);
                    }
                }
                else if (_speed.Value < 0.001f)
                {
                    _state = MotionState.Idle;
                }
            }
            else if (_state == MotionState.PlayAnimation)
            {
                if (!driver.IsAnimationRequested())
                {
                    _state = MotionState.Idle;
                    // CrossFade takes a duration normalized to the current state's length, so 0.25
                    // seconds on a 2-second state becomes 0.125.
                    float time = 0.25f / _animator.GetCurrentAnimatorStateInfo(0).length;
                    _animator.CrossFade("Idle", time, 0, 0f);
                    _currentClip = null;
                }
                else if (driver.CurrentClip != _currentClip || driver.NextClip())
                {
                    // Because of the ||, NextClip is called only when the clip is unchanged;
                    // either case restarts playback through PlayClip.
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    Vector3? stepTarget;
                    Quaternion? rotation;
                    if (driver.IsMatchRequired(out stepTarget, out rotation))
                    {
                        Transform transform = _animator.gameObject.transform;

                        if (stepTarget != null)
                        {
                            float distance = Vector3.Distance(transform.position, (Vector3) stepTarget);

                            // move a bit noticeably towards target.
                            if (distance > .1f)
                            {
                                // A position more than 0.1 units away, or a rotation more than 30°
                                // off, is snapped to at once. Closer targets are approached at 0.1
                                // units and 30° per second.
                                transform.position = (Vector3) stepTarget;
                            }
                            else if (!Mathf.Approximately(distance, 0))
                            {
                                transform.position = Vector3.MoveTowards(transform.position, (Vector3) stepTarget,
                                                                         deltaTime*.1f);
                            }
                        }

                        if (rotation != null)
                        {
                            // rotate 30° per second.
                            float dAngle = Quaternion.Angle(transform.rotation, (Quaternion)rotation);
                            if (dAngle > 30)
                            {
                                transform.rotation = (Quaternion) rotation;
                            }
                            else if (!Mathf.Approximately(dAngle, 0))
                            {
                                transform.rotation = Quaternion.RotateTowards(transform.rotation, (Quaternion)rotation,
                                                                              deltaTime*30);
                            }
                        }
                    }
                }
            }

            // Runs for every state, after any transition made this frame.
            SetContinousFloats();
        }

        /// <summary>
        /// Adds this frame's share of the state length to the layer 0 normalized time and allows
        /// leaving once the sum passes 1. Example: with a 2 s length, a 0.02 s delta adds 0.01, so
        /// a normalized time of 0.995 gives 1.005 and returns true.
        /// </summary>
        private bool CanLeaveIdle(float deltaTime)
        {
            if (_idleIsAbortable)
                return true;

            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);

            float normalizedDeltaTime = deltaTime/state.length;

            return (state.normalizedTime + normalizedDeltaTime) > 1;
        }

        private void SetContinousFloats()
        {
            _animator.SetFloat("Dir", _dir.Value);
            _animator.SetFloat("Speed", _speed.Value);
        }

        /// <summary>
        /// Determines whether the current playing state is state with the specified state name.
        /// </summary>
        /// <param name="stateName">Name of the state.</param>
        /// <returns>
        /// 	<c>true</c> if the current playing state is state with the specified state name; otherwise, <c>false</c>.
        /// </returns>
        public bool IsStateActive(string stateName)
        {
            // This query and the next read layer 0 only.
            return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        public float GetCurrentActiveStateNormalizedTime()
        {
            return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }

        /// <summary>
        /// Plays the animation.
        /// </summary>
        public void PlayClip(AnimationClip clip, float fade = 0f)
        {
            // Read before the controller swap, because its name, time and length are needed to
            // resume and cross-fade.
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);

            // The fade in seconds becomes a fraction of the current state's length, cut to
            // whatever remains of its cycle. For a 2 s state at progress 0.9, 0.2 s remain, so a
            // 0.5 s fade becomes 0.1. At progress 0.5 it becomes 0.5/2 = 0.25.
            if (fade > 0f)
            {
                float length = stateInfo.length;
                float progress = Mathf.Repeat(stateInfo.normalizedTime, 1f);

                if (length - progress*length < fade)
                    fade = 1 - progress;
                else fade = fade/length;
            }

            AnimatorOverrideController previousController = _animator.runtimeAnimatorController
                                                            as AnimatorOverrideController;

            // Each call builds a new override, with SpecialA holding the new clip and SpecialB the
            // previous one. The old override is destroyed only after the Animator has switched to
            // the new one.
            AnimatorOverrideController newController = new AnimatorOverrideController();
            newController.runtimeAnimatorController = _controller;

            newController["SpecialA"] = clip;
            if (_currentClip != null)
                newController["SpecialB"] = _currentClip;

            _animator.runtimeAnimatorController = newController;
            if (previousController != null)
                Object.Destroy(previousController);

            // With no fade, the new clip starts from its beginning.
            if (fade == 0f)
            {
                _animator.Play("SpecialA", 0, 0f);
            }
            else
            {
                // To fade, the Animator first resumes what was playing at its old normalized time,
                // and then cross-fades into SpecialA. That is the previous special clip through
                // SpecialB, or else the original state by its name hash.
                if (_currentClip != null)
                {
                    _animator.Play("SpecialB", 0, stateInfo.normalizedTime);
                }
                else
                {
                    _animator.Play(stateInfo.nameHash, 0, stateInfo.normalizedTime);
                }

                // Update is called 2x because of a Unity Bug
                _animator.Update(0);
                _animator.Update(0);

                _animator.CrossFade("SpecialA", fade);
            }

            // Update is called 2x because of a Unity Bug
            _animator.Update(0);
            _animator.Update(0);

            // Recorded last so the next call can place this clip in SpecialB.
            _currentClip = clip;
        }

        /// <summary>
        /// Gets the normalized time of a playing animation clip.
        /// </summary>
        /// <param name="clip"></param>
        /// <returns></returns>
        public float GetNormalizedTime(AnimationClip clip)
        {
            // Returns 0 unless this exact clip is playing in PlayAnimation. During a transition it
            // reads the next state, which after a PlayClip cross-fade is SpecialA.
            if (_state != MotionState.PlayAnimation)
                return 0f;

            if (_currentClip != clip)
                return 0f;

            AnimatorStateInfo targetInfo;

            if (_animator.IsInTransition(0))
                targetInfo = _animator.GetNextAnimatorStateInfo(0);
            else
                targetInfo = _animator.GetCurrentAnimatorStateInfo(0);

            return targetInfo.normalizedTime;
        }

        /// <summary>
        /// Gets the time of the playing animation clip.
        /// </summary>
        /// <param name="clip"></param>
        /// <returns></returns>
        public float GetTime(AnimationClip clip)
        {
            if (_state != MotionState.PlayAnimation)
                return 0f;

            if (_currentClip != clip)
                return 0f;

            AnimatorStateInfo targetInfo;

            if (_animator.IsInTransition(0))
                targetInfo = _animator.GetNextAnimatorStateInfo(0);
            else
                targetInfo = _animator.GetCurrentAnimatorStateInfo(0);

            // Same checks as GetNormalizedTime; the normalized time times the state length gives
            // seconds into the state.
            return targetInfo.normalizedTime * targetInfo.length;
        }

        public void SetPosture(string posture)
        {

        }
    }
}
