/*
 * Drives a Mecanim Animator from an IMecaDriver through a per-frame state machine. Each Update
 * reads the driver's requests and moves MotionState between "start" and steady states. It does
 * this by raising animator bools and watching which base-layer state is active, then pushes
 * smoothed direction and speed, idle weight shifts and talk-gesture intensity into animator
 * floats. Arbitrary clips play through a fresh AnimatorOverrideController built over the
 * controller captured when Animator was assigned, so Animator has to be set before Update,
 * SetPosture or PlayClip do any work. A posture is a single animator bool that stays raised until
 * another posture replaces it.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    /// <summary>
    /// All smoothing values, timers, posture name and clip are per-instance fields, so one wrapper
    /// serves one animator.
    /// </summary>
    public class MecanimWrapper : IMecaWrapper
    {
        #region user tunable

        /// <summary>
        /// Get or sets the steering multiplier, which is the ration between the move angle
        /// and the silhouette of the character. A value of 1 causes the silhouette of the
        /// character to finish in the direction of movement.
        /// </summary>
        public float SteerRatio
        {
            get { return _steerRatio; }
            set { _steerRatio = value; }
        } float _steerRatio = 1f;

        /// <summary>
        /// Gets or sets the step ratio. It affects the interpretation of Step input values
        /// provided by <see cref="IMecaDriver.Step"/>.
        /// </summary>
        public float StepRatio
        {
            get { return _stepRatio; }
            set { _stepRatio = value; }
        } float _stepRatio = 8f;

        #endregion
        
        /// <summary>
        /// Assigning a different animator re-captures its controller through Init; assigning the
        /// same animator again does nothing.
        /// </summary>
        public Animator Animator
        {
            get { return _animator; }
            set
            {
                if(_animator != value) 
                {
                    _animator = value;
                    Init();
                }
            }
        }

        void Init()
        {
            // PlayClip wraps this captured controller in every new override, so overrides do not
            // wrap one another as long as the animator is assigned before any clip is played.
            _controller = _animator != null ? _animator.runtimeAnimatorController : null;
        }

        /// <summary>
        /// Only references are cleared; MotionState, the smoothing values and the posture name keep
        /// their values.
        /// </summary>
        public void Destroy()
        {
            _animator = null;
            _controller = null;
            _currentClip = null;
        }

        //
        //  IMecaWrapper IMP.
        //

        MotionState _state;
        /// <summary>
        /// Clip bound to the SpecialA slot by the last PlayClip; the next PlayClip moves it into
        /// SpecialB so a cross fade can start from it. Leaving PlayAnimation sets it back to null.
        /// </summary>
        AnimationClip _currentClip;
        Animator _animator;
        RuntimeAnimatorController _controller;


        /// <summary>
        /// Feed the "Speed" and "Dir" floats; Set is used where the value must jump, Change is
        /// called with the frame dt for gradual updates.
        /// </summary>
        ContinuousFloat _speed = new ContinuousFloat(0f, 1f);
        ContinuousFloat _moveDir = new ContinuousFloat(0f, 1.5f);
        /// <summary>
        /// Seconds until the next random idle weight shift; it starts at 4, so the first shift
        /// comes after 4 seconds with shifting enabled.
        /// </summary>
        float _nextWeightShiftRoll = 4f;
        WeightShift _standWeight = new WeightShift(1f);

        /// <summary>
        /// Seconds until the next talk-gesture roll, counted down only while talking is requested.
        /// </summary>
        float _nextTalkGestureRoll = 4f;
        WeightShift _talkGesture = new WeightShift(4f);

        public MotionState MotionState
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Name of the animator bool that is the active posture; the empty string means no posture.
        /// </summary>
        string _currentActivePosture = "";
        /// <summary>
        /// The old bool is lowered before the new one is raised, so at most one posture bool is
        /// true. Passing the current name lowers and re-raises it, and passing "" only clears. A
        /// non-empty name needs Animator to be set.
        /// </summary>
        public void SetPosture(string postureName)
        {
            // Remove current posture
            if (_currentActivePosture != "")
            {
                _animator.SetBool(_currentActivePosture, false);
            }

            _currentActivePosture = postureName;
            
            // Set new posture
            if (_currentActivePosture != "")
            {
                _animator.SetBool(_currentActivePosture, true);
            }
        }

        /// <summary>
        /// Call once per frame. Each call runs only the branch for the current MotionState, so a
        /// state set in one frame is handled from the next. The Start* states keep their trigger
        /// bool raised until the animator has actually entered the target state, and only then
        /// lower it.
        /// </summary>
        public void Update(IMecaDriver driver)
        {
            // Zero dt (for example with Time.timeScale at 0) skips the whole frame, including the
            // continuous parameters.
            float dt = Time.deltaTime;

            // Skip update if time delta is zero.
            if (dt == 0f)
                return;

            if (_animator == null)
                return;

            // Read once here because it drives the talk-gesture intensity at the end, whatever the
            // state.
            bool talk = driver.IsTalkGestureRequested();
            // Only the idle fallback branch below can set this; every other path relaxes the stand
            // weight.
            bool stand = false;

            if (_state == MotionState.Idle)
            {
                // Priority from Idle is stand turn, then walk, then small step, then clip
                // playback; only the first request found is acted on.
                if (driver.IsStandTurnRequested())
                {
                    _state = MotionState.StartStandTurn;
                    _animator.SetBool("StandTurn", true);
                    // TurnDir is the move angle divided by 180, so -180..180 degrees maps to
                    // -1..1; 90 degrees gives 0.5.
                    _animator.SetFloat("TurnDir", driver.MoveAngle / 180f);
                    _speed.Set(0f);
                }
                else if (driver.IsWalkRequested())
                {
                    _state = MotionState.StartWalk;
                    _animator.SetBool("StartWalk", true);
                    _animator.SetBool("StopWalk", false);
                    _animator.SetFloat("TurnDir", driver.MoveAngle / 180f);

                    _speed.Set(0f);
                }
                else if (driver.IsStepRequested())
                {
                    _state = MotionState.StartSmallStep;

                    // Step and Strafe are written before SmallStep is raised, so the step starts
                    // from this frame's values.
                    UpdateStepStrafe(driver);

                    _animator.SetBool("SmallStep", true);
                }
                else if (driver.IsAnimationRequested())
                {
                    _state = MotionState.PlayAnimation;
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    // Here weight shifting follows the talk-gesture request, so idling without
                    // that request relaxes the stand weight.
                    stand = driver.IsTalkGestureRequested();

                    // Target is SteerRatio * MoveAngle / 180; with the default ratio 1 and an
                    // angle of 45 the target is 0.25.
                    _moveDir.Change(_steerRatio * driver.MoveAngle / 180f, dt);
                }
            }
            else if (_state == MotionState.StartSmallStep)
            {
                // Step values keep tracking the driver until either step state has been entered.
                UpdateStepStrafe(driver);

                // Either side's step state counts as entered; lowering SmallStep then keeps the
                // step from firing again once Idle is reached.
                if (IsStateActive("Base Layer.SmallStepLeft") ||
                    IsStateActive("Base Layer.SmallStepRight"))
                {
                    _state = MotionState.SmallStep;
                    _animator.SetBool("SmallStep", false);
                }
            }
            else if (_state == MotionState.SmallStep)
            {
                if (IsStateActive("Base Layer.Idle"))
                {
                    _state = MotionState.Idle;
                }
            }
            else if (_state == MotionState.StartStandTurn)
            {
                if (IsStateActive("Base Layer.StandTurn"))
                {
                    _state = MotionState.StandTurn;
                    _animator.SetBool("StandTurn", false);
                }
            }
            else if (_state == MotionState.StandTurn)
            {
                if (IsStateActive("Base Layer.Idle"))
                {
                    _state = MotionState.Idle;
                }
            }
            else if (_state == MotionState.StartWalk)
            {
                // While the walk starts, speed jumps straight to the driver's speed and direction
                // keeps easing.
                _moveDir.Change(_steerRatio * driver.MoveAngle / 180f, dt);
                _speed.Set(driver.MoveSpeed);

                if (IsStateActive("Base Layer.Move"))
                {
                    _state = MotionState.Walk;
                    _animator.SetBool("StartWalk", false);
                }
            }
            else if (_state == MotionState.Walk)
            {
                // Matches required
                Vector3? position;
                Quaternion? rotation;
                // A match request without a stop snaps the transform to the given pose. It also
                // skips the rest of the walk logic this frame, including speed and direction
                // updates.
                if (!driver.IsStopRequested() && driver.IsMatchRequired(out position, out rotation))
                {
                    if (position.HasValue) _animator.transform.position = position.Value;
                    if (rotation.HasValue) _animator.transform.rotation = rotation.Value;
                }
                else if (IsStateActive("Base Layer.Move") && driver.IsTurnAroundRequested())
                {
                    _state = MotionState.StartTurnAround;
                    _animator.SetBool("TurnAround", true);
                }
                else if (IsStateActive("Base Layer.Stop Left Foot") ||
                    IsStateActive("Base Layer.Stop Right Foot"))
                {
                    _state = MotionState.Stop;
                    _animator.SetBool("StopWalk", false);
                }
                else
                {
                    _moveDir.Change(_steerRatio * driver.MoveAngle / 180f, dt);
                    _speed.Change(driver.MoveSpeed, dt);

                    bool stop = driver.IsStopRequested();
                    _animator.SetBool("StopWalk", stop);
                    // TurnDir carries the move angle only while a stop is requested and is 0
                    // otherwise.
                    _animator.SetFloat("TurnDir", stop ? (driver.MoveAngle / 180f) : 0f);
                }
            }
            else if (_state == MotionState.Stop)
            {
                // Speed and direction ease to zero for the whole stop.
                _speed.Change(0f, dt);
                _moveDir.Change(0f, dt);

                if (driver.IsAnimationRequested())
                {
                    _state = MotionState.PlayAnimation;
                    PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                }
                else
                {
                    Vector3? position;
                    Quaternion? rotation;
                    if (driver.IsMatchRequired(out position, out rotation) && !driver.IsStepRequested())
                    {
                        float normalizedTime = GetCurrentActiveStateNormalizedTime();
                        float scalar = driver.MatchScale;
                        // t is a bell over the stop state's normalized time n: 1 at n = 0.5, 1 -
                        // 6*0.25^2 = 0.625 at 0.25 or 0.75, and 0 once |n - 0.5| reaches about
                        // 0.41. Matching is therefore strongest mid-stop and absent near the ends.
                        float t = Mathf.Clamp01(1f - 6f * Mathf.Pow(Math.Abs(normalizedTime - 0.5f), 2f));
                        scalar *= t;

                        if (scalar > 0f)
                        {
                            Transform trans = _animator.transform;
                            // Position moves at most 0.3 * scalar units per second and rotation at
                            // most 45 * scalar degrees per second; with MatchScale 1 at mid-stop
                            // that is 0.3 units/s and 45°/s.
                            if (position.HasValue) trans.position = Vector3.MoveTowards(trans.position, position.Value, dt * scalar * 0.3f);
                            if (rotation.HasValue) trans.rotation = Quaternion.RotateTowards(trans.rotation, rotation.Value, dt * scalar * 45f);
                        }
                    }
                }

                // This check runs even after the clip branch above, so a walk request in the same
                // frame replaces the PlayAnimation state set there. An angle beyond 120 degrees
                // either way turns around instead of walking.
                if (driver.IsWalkRequested())
                {
                    if (Math.Abs(driver.MoveAngle) > 120f)
                    {
                        _state = MotionState.StartTurnAround;
                        _animator.SetBool("TurnAround", true);
                    }
                    else
                    {
                        _state = MotionState.StartWalk;
                        _animator.SetBool("StartWalk", true);
                    }
                }
                else
                {
                    if (IsStateActive("Base Layer.Idle"))
                    {
                        _state = MotionState.Idle;
                    }
                }
            }
            else if (_state == MotionState.StartTurnAround)
            {
                // Leaving Move is taken as the sign that the turn-around has begun.
                if (!IsStateActive("Base Layer.Move"))
                {
                    _state = MotionState.TurnAround;
                    _animator.SetBool("TurnAround", false);
                }
            }
            else if (_state == MotionState.TurnAround)
            {
                bool stop = driver.IsStopRequested();
                // Speed eases toward 0.6 for the length of the turn.
                _speed.Change(0.6f, dt);
                _animator.SetBool("StopWalk", stop);
                
                if (IsStateActive("Base Layer.Move"))
                {
                    _state = MotionState.Walk;
                }
                else if (IsStateActive("Base Layer.Idle"))
                {
                    _speed.Set(0f);
                    _state = MotionState.Idle;
                }
                else if (stop && IsStateActive("Base Layer.Stop Left Foot") || IsStateActive("Base Layer.Stop Right Foot"))
                {
                    _state = MotionState.Stop;
                    _animator.SetBool("StopWalk", true);
                }
            }
            else if (_state == MotionState.PlayAnimation)
            {
                // Playback ends as soon as the driver stops requesting a clip.
                if (!driver.IsAnimationRequested())
                {
                    if (driver.IsWalkRequested())
                    {
                        _state = MotionState.StartWalk;
                        _animator.SetBool("StartWalk", true);
                        _animator.SetBool("StopWalk", false);
                        _animator.SetFloat("TurnDir", driver.MoveAngle / 180f);

                        // Fade into new state.
                        float fade = 0.5f / _animator.GetCurrentAnimatorStateInfo(0).length;
                        // CrossFade takes a duration relative to the current state's length, so
                        // 0.5 seconds divided by that length gives a half-second fade; a 2-second
                        // state gives 0.25.
                        _animator.CrossFade("Move", fade, 0, 0f);
                        // With no current clip, the next PlayClip binds nothing to SpecialB and
                        // fades from whatever state is active.
                        _currentClip = null;
                        _speed.Set(1f);
                    }
                    else
                    {
                        _state = MotionState.Idle;

                        // Fade into new state.
                        float fade = 0.25f / _animator.GetCurrentAnimatorStateInfo(0).length;
                        // Same conversion as above, for a quarter-second fade into Idle.
                        _animator.CrossFade("Idle", fade, 0, 0f);
                        _currentClip = null;
                    }
                }
                else
                {
                    // A different clip, or the driver advancing to its next clip, restarts
                    // playback; NextClip is evaluated only when the clip reference is unchanged.
                    if (driver.CurrentClip != _currentClip || driver.NextClip())
                    {
                        PlayClip(driver.CurrentClip, driver.CurrentClipFadeTime);
                    }
                    else
                    {
                        Vector3? position;
                        Quaternion? rotation;
                        if (driver.IsMatchRequired(out position, out rotation))
                        {
                            Transform animatorTransform = Animator.gameObject.transform;
                            if (position.HasValue)
                            {
                                float distance = Vector3.Distance(animatorTransform.position, position.Value);
                                // Gaps over 0.2 units snap at once; smaller non-zero gaps close at
                                // 0.4 * MatchScale units per second.
                                if (distance > 0.2f)
                                {
                                    animatorTransform.position = position.Value;
                                }
                                else if (!Mathf.Approximately(distance,0f))
                                {
                                    animatorTransform.position = Vector3.MoveTowards(animatorTransform.position, position.Value, dt * 0.4f * driver.MatchScale);
                                }
                            }

                            if (rotation.HasValue)
                            {
                                float angle = Quaternion.Angle(animatorTransform.rotation, rotation.Value);
                                // Errors over 30 degrees snap at once; smaller non-zero ones close
                                // at 30 * MatchScale degrees per second.
                                if (angle > 30f)
                                {
                                    animatorTransform.rotation = rotation.Value;
                                }
                                else if(!Mathf.Approximately(angle, 0f))
                                {
                                    animatorTransform.rotation = Quaternion.RotateTowards(animatorTransform.rotation, rotation.Value, dt * 30f * driver.MatchScale);
                                }
                            }
                        }
                    }
                }
            }

            // Runs after whichever state branch ran, on every frame that passed the early returns.
            SetContinousProperties();
            UpdateWeightShift(stand, dt);
            UpdateTalkGestures(talk, dt);
        }

        /// <summary>
        /// While enabled, a gesture of size 0.25 to 1 in either direction is rolled every 1.5 to 3
        /// seconds (its 0.75-1.5 s lifetime plus a 0.75-1.5 s pause). Disabling sets the countdown
        /// to 0, so re-enabling rolls a gesture on the next frame.
        /// </summary>
        void UpdateTalkGestures(bool enabled, float dt)
        {
            if (enabled)
            {
                _nextTalkGestureRoll -= dt;

                if (_nextTalkGestureRoll < 0f)
                {
                    float speed = UnityEngine.Random.Range(3f, 5f);
                    float delta = 0f;

                    // Even odds pick the sign of the gesture.
                    if (UnityEngine.Random.value > 0.5)
                    {
                        delta = UnityEngine.Random.Range(0.25f, 1f);
                    }
                    else
                    {
                        delta = UnityEngine.Random.Range(-0.25f, -1f);
                    }

                    float lifetime = UnityEngine.Random.Range(0.75f, 1.5f);

                    _talkGesture.Shift(delta, speed, lifetime);
                    _nextTalkGestureRoll = lifetime + UnityEngine.Random.Range(0.75f, 1.5f);
                }
            }
            else
            {
                _nextTalkGestureRoll = 0f;
                _talkGesture.Relax(5f);
            }

            _talkGesture.Update(dt);
            // The parameter name has to match the animator controller's exactly.
            _animator.SetFloat("SpeachIntensity", _talkGesture.Value);
        }

        /// <summary>
        /// While enabled, a shift with delta between -1 and 1 comes every 6 to 11 seconds (3-5 s
        /// lifetime plus a 3-6 s pause). Disabling resets the countdown to 4, so the first shift
        /// after standing again waits 4 seconds.
        /// </summary>
        void UpdateWeightShift(bool enabled, float dt)
        {
            if (enabled)
            {
                _nextWeightShiftRoll -= dt;

                if (_nextWeightShiftRoll < 0f)
                {
                    float speed = UnityEngine.Random.Range(1f, 3f);
                    float delta = UnityEngine.Random.Range(-1f, 1f);
                    float lifetime = UnityEngine.Random.Range(3f, 5f);

                    _standWeight.Shift(delta, speed, lifetime);
                    _nextWeightShiftRoll = lifetime + UnityEngine.Random.Range(3f, 6f);
                }
            }
            else
            {
                _nextWeightShiftRoll = 4f;
                _standWeight.Relax(5f);
            }

            _standWeight.Update(dt);
            _animator.SetFloat("IdleVariation", _standWeight.Value);
        }

        void UpdateStepStrafe(IMecaDriver driver)
        {
            // Driver values are scaled by StepRatio and clamped to -1..1; with the default 8, a
            // Step of 0.05 gives 0.4, and anything past 0.125 saturates.
            float strafe = Mathf.Clamp(driver.Strafe * _stepRatio, -1f, 1f);
            float step = Mathf.Clamp(driver.Step * _stepRatio, -1f, 1f);
            _animator.SetFloat("Strafe", strafe);
            _animator.SetFloat("Step", step);
        }

        /// <summary>
        /// The posture bool is re-raised every frame, so it comes back on the next frame if the
        /// animator no longer has it set.
        /// </summary>
        void SetContinousProperties()
        {
            _animator.SetFloat("Dir", _moveDir.Value);
            _animator.SetFloat("Speed", _speed.Value);

            if (_currentActivePosture != "")
            {
                _animator.SetBool(_currentActivePosture, true);
            }
        }

        #region mecanim helper methods

        /// <summary>
        /// Checks layer 0 only, against full names such as "Base Layer.Idle"; during a transition
        /// this is still the state being left.
        /// </summary>
        public bool IsStateActive(string stateName)
        {
            return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        /// <summary>
        /// On looping states this keeps growing past 1, one unit per completed loop.
        /// </summary>
        public float GetCurrentActiveStateNormalizedTime()
        {
            return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }

        /// <summary>
        /// Plays the clip on layer 0 through the SpecialA override slot. A positive fade, given in
        /// seconds, is converted into a fraction of the current state's length for CrossFade; zero
        /// plays the clip from its start with no fade.
        /// </summary>
        public void PlayClip(AnimationClip clip, float fade = 0f)
        {
            // Remember current active states
            AnimatorStateInfo state0 = _animator.GetCurrentAnimatorStateInfo(0);
            // Layer 1 is saved only when a posture is active and the layer exists; otherwise a
            // default info with nameHash 0 skips the restore below.
            AnimatorStateInfo state1 = (_animator.layerCount > 1 && _currentActivePosture != "") ? 
                _animator.GetCurrentAnimatorStateInfo(1) : 
                new AnimatorStateInfo();

            if (fade > 0f)
            {
                // Try to create smooth fade based on current state normalized time
                float stateLength = state0.length;
                float stateElapsedTime = Mathf.Repeat(state0.normalizedTime, 1f);
                // Time left in the current loop of the state. For a 2 s state at normalizedTime
                // 1.75 the elapsed fraction is 0.75, which leaves 0.5 s. A 1 s fade does not fit
                // and becomes 0.25 (the remaining fraction), while a 0.25 s fade fits and becomes
                // 0.125.
                float fadeProgression = (stateLength - (stateElapsedTime * stateLength));

                if (fadeProgression < fade)
                {
                    fade = 1f - stateElapsedTime;
                }
                else
                {
                    fade /= stateLength;
                }
            }

            // Create an override controller due limitation of mecanim
            // to specify base animation state per animation clip
            AnimatorOverrideController current = _animator.runtimeAnimatorController as AnimatorOverrideController;
            // A new override is built on every call over the captured base controller; SpecialA
            // gets the new clip and SpecialB the previous one.
            AnimatorOverrideController overrideController = new AnimatorOverrideController();
            overrideController.runtimeAnimatorController = _controller;
            overrideController["SpecialA"] = clip;
            
            if (_currentClip != null)
            {
                overrideController["SpecialB"] = _currentClip;
            }

            _animator.runtimeAnimatorController = overrideController;
            
            // Destroy previous active override controller.
            if (current != null)
            {
                // The old override is destroyed only after the new one is in place on the
                // animator.
                UnityEngine.Object.Destroy(current);
            }

            // Play new clip or fade new clip part
            if (fade == 0)
            {
                _animator.Play("SpecialA", 0, 0);
            }
            else
            {
                if (_currentClip != null)
                {
                    // Replays the previous clip (now in SpecialB), or the same state by hash, at
                    // its current time, so the cross fade starts from the pose that was showing
                    // before the controller swap.
                    _animator.Play("SpecialB", 0, state0.normalizedTime);
                }
                else
                {
                    _animator.Play(state0.nameHash, 0, state0.normalizedTime);
                }

                // Zero-time updates apply the Play without advancing the animation.
                _animator.Update(0f);

                // @hack: without two updates, rendering artifacts appear (on initial cross fades)
                _animator.Update(0f);

                // fade here is the fraction computed above, not seconds.
                _animator.CrossFade("SpecialA", fade);
            }

            // Mecanim has problem with restoring active state of layers unless nameHash of current
            // state is provided explicitly.
            if (state1.nameHash != 0)
            {
                // Puts the posture layer back at the state and time saved before the swap.
                _animator.Play(state1.nameHash, 1, state1.normalizedTime);
            }

            // @hack: without two updates, rendering artifacts appear (on initial cross fades)
            _animator.Update(0f);
            _animator.Update(0f);

            // Recorded last so the next call can bind this clip to SpecialB.
            _currentClip = clip;
        }

        /// <summary>
        /// Returns 0 unless this clip is the one being played in PlayAnimation. During a transition
        /// it reads the destination state, so the new clip's time is reported as soon as a fade
        /// starts.
        /// </summary>
        public float GetNormalizedTime(AnimationClip clip)
        {
            if (_state != MotionState.PlayAnimation)
                return 0f;

            if (_currentClip != clip)
                return 0f;

            AnimatorStateInfo info = _animator.IsInTransition(0) ? _animator.GetNextAnimatorStateInfo(0) : _animator.GetCurrentAnimatorStateInfo(0);
            
            return info.normalizedTime;
        }

        public float GetTime(AnimationClip clip)
        {
            if (_state != MotionState.PlayAnimation)
                return 0f;

            if (_currentClip != clip)
                return 0f;

            AnimatorStateInfo info = _animator.IsInTransition(0) ? _animator.GetNextAnimatorStateInfo(0) : _animator.GetCurrentAnimatorStateInfo(0);
            // Seconds counted across loops; normalized time 1.5 on a 2 s clip gives 3.
            return info.normalizedTime * info.length;
        }

        #endregion
    }
}
