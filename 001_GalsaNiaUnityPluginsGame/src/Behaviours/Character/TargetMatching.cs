/*
 * Steers an avatar onto a requested ground position and facing, which is either an exact rotation
 * or a point to look at, and reports what is left as deltas to an AvatarController. The setters
 * only store targets. Update measures horizontal distance and yaw error, picks a strategy
 * (StandTurn, SmallStep, Morph or None), and calls Clear once nothing is left to do, which makes
 * IsRequested false. The query members then expose that strategy, the local step and strafe
 * offsets, and the last signed yaw error. Several IMecaDriver members return fixed values.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class TargetMatching : IMecaDriver
    {
        AvatarController _ctrl;
        /// <summary>
        /// Signed yaw error in degrees, in -180..180, from the last Update that did not clear;
        /// returned by MoveAngle.
        /// </summary>
        float _angle = 0;

        /// <summary>
        /// An explicit rotation in _rot takes precedence over the look-at point in _rotTarget in
        /// DeltaRotation.
        /// </summary>
        Quaternion? _rot;
        Vector3? _pos;
        Vector3? _rotTarget;
        MatchingStrategy _strategy;

        public TargetMatching(AvatarController avatarController)
        {
            this._ctrl = avatarController;
        }

        #region IMecaDriver interface

        public bool IsRequested 
        {
            get { return _rot.HasValue || _pos.HasValue || _rotTarget.HasValue; }
        }

        public void Clear()
        {
            _rot = null;
            _pos = null;
            _rotTarget = null;
            _strategy = MatchingStrategy.None;
        }

        public Vector3 LocalDeltaPos
        {
            get
            {
                // Rotates the world delta into the avatar's own frame, so z is forward (Step) and
                // x is sideways (Strafe).
                Quaternion q = Quaternion.Inverse(_ctrl.GetRotation());
                return q * DeltaPos;
            }
        }

        public Vector3 DeltaPos
        {
            get 
            {
                if (_pos.HasValue)
                {
                    Vector3 d = _pos.Value - _ctrl.GetPosition();
                    // Height is dropped, so only distance along the ground counts toward
                    // PositionalError.
                    d.y = 0;
                    return d;
                }
                return Vector3.zero;
            }
        }
        
        public float DeltaRotationAngle
        {
            get
            {
                // DeltaAngle folds the yaw into -180..180 before the magnitude is taken: 350
                // degrees becomes 10.
                return Math.Abs(Mathf.DeltaAngle(0, DeltaRotation.eulerAngles.y));
            }
        }
        
        public Quaternion DeltaRotation
        {
            get 
            {
                if (_rot.HasValue)
                {
                    return _rot.Value * Quaternion.Inverse(_ctrl.GetRotation());
                }
                if (_rotTarget.HasValue)
                {
                    Vector3 current = _ctrl.GetForwardDir();
                    Vector3 desired = _rotTarget.Value - _ctrl.GetPosition();
                    // The look direction is flattened, so the rotation from the current forward is
                    // a yaw toward the point.
                    desired.y = 0;

                    return Quaternion.FromToRotation(current, desired);
                }
                return Quaternion.identity;
            }
        }

        public void SetOrientationTarget(Vector3 targetPosition)
        {
            _rotTarget = targetPosition;
            // Setting a new target resets the tolerance, so SetRotationTolerance has to be called
            // after it.
            _targetAngleTolerance = 0;
        }

        private float _targetAngleTolerance;
        public void SetRotationTolerance(float angle)
        {
            _targetAngleTolerance = angle;
        }

        public void SetRotation(Quaternion rot)
        {
            _rot = rot;
            _targetAngleTolerance = 0;
        }

        public void SetPosition(Vector3 pos)
        {
            _pos = pos;
        }

        public void Update()
        {
            if (!IsRequested)
                return;

            // The order matters. Over 0.15 units away and over 25 degrees off gives a turn in
            // place first; only distance gives a small step; only yaw needs more than 15 degrees,
            // or more than the tolerance when that is larger. For example, 0.1 units and 20
            // degrees with a tolerance of 30 falls through to the motion-state check.
            if (PositionalError > 0.15f && RotationalError > 25)
                _strategy = MatchingStrategy.StandTurn;
            else if (PositionalError > 0.15f)
                _strategy = MatchingStrategy.SmallStep;
            else if (RotationalError > Math.Max(15, _targetAngleTolerance))
                _strategy = MatchingStrategy.StandTurn;
            else if (_ctrl.GetMotionState() == MotionState.Idle ||
                    (_ctrl.GetMotionState() == MotionState.SmallStep && Math.Abs(this.Strafe) < 0.01f && Math.Abs(this.Step) < 0.01f))
                _strategy = MatchingStrategy.None;
            else
                _strategy = MatchingStrategy.Morph;

            if (_strategy == MatchingStrategy.None)
            {
                // Dropping every target ends the request, so later Updates return at once.
                Clear();
                return;
            }

            _angle = Mathf.DeltaAngle(0, DeltaRotation.eulerAngles.y);
        }

        enum MatchingStrategy
        {
            None,
            Morph,
            StandTurn,
            SmallStep
        }

        float RotationalError
        {
            get
            {
                return Math.Abs(Mathf.DeltaAngle(0, DeltaRotation.eulerAngles.y));
            }
        }

        float PositionalError
        {
            get
            {
                return DeltaPos.magnitude;
            }
        }

        public float MatchScale
        {
            get
            {
                return 1;
            }
        }

        public bool IsMatchRequired(out Vector3? pos, out Quaternion? rot)
        {
            // The stored position is returned only while there is some horizontal error.
            if (PositionalError > 0)
                pos = _pos;
            else
                pos = null;

            if (RotationalError > 0)
                rot = _ctrl.GetRotation() * DeltaRotation;
            else
                rot = null;

            return pos.HasValue || rot.HasValue;
        }

        public bool IsStandTurnRequested()
        {
            return _strategy == MatchingStrategy.StandTurn;
        }
        public bool IsTurnAroundRequested()
        {
            return false;
        }
        public bool IsWalkRequested()
        {
            return false;
        }
        public bool IsStepRequested()
        {
            return _strategy == MatchingStrategy.SmallStep;
        }
        public bool IsStopRequested()
        {
            return true;
        }
        public bool IsAnimationRequested()
        {
            return false;
        }

        public bool NextClip()
        {
            return false;
        }

        public AnimationClip CurrentClip
        {
            get { return null; }
        }

        public float CurrentClipFadeTime
        {
            get { return 0; }
        }

        /// <summary>
        /// Forward and sideways components of the remaining offset, in the avatar's local frame.
        /// </summary>
        public float Step
        {
            get { return this.LocalDeltaPos.z; }
        }

        public float Strafe
        {
            get { return this.LocalDeltaPos.x; }
        }

        public float MoveSpeed
        {
            get { return 0; }
        }

        public float MoveAngle
        {
            get
            {
                return _angle;
            }
        }

        public bool IsTalkGestureRequested()
        {
            return false;
        }
        #endregion
    }
}
