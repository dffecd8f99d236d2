/*
 * Simulates a chain of joints, each driving a Transform, as a springy swaying branch.
 * CalculateForces runs from the tip of the chain to the root: each joint splits its summed force
 * into a part along the link to its parent, which it passes up, and a sideways part that turns the
 * link. Move then runs from the root to the tip, turning each joint's rotation by its sideways
 * force with damping and a spring pull back. It places each Transform by rotating its rest offset
 * around the parent. Move uses the sideways forces that CalculateForces stored.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class BranchJoint
    {
        private readonly Transform _target;
        private readonly BranchJoint _parent;
        private BranchJoint _child;

        /// <summary>
        /// Sum of added forces, including the along-link forces pushed up from the child; it grows
        /// until ResetLocalForce clears it.
        /// </summary>
        private Vector3 _localForce;

        private Vector3 _translationForce;
        private Vector3 _angularForce;

        private Vector3 _angularVelocity;
        /// <summary>
        /// Rotation vector relative to the parent: Move treats its direction as the axis and its
        /// length as the angle in radians.
        /// </summary>
        private Vector3 _localRotation;

        private float _mass = 1;

        private readonly Vector3 _originalPosition;
        /// <summary>
        /// Rest offset from the parent. Move always rotates this fixed offset, so the link length
        /// never changes; it stays zero for the root.
        /// </summary>
        private readonly Vector3 _originalFromParent;

        public BranchJoint(Transform target, BranchJoint parent, int rank)
        {
            _originalPosition = target.position;

            if (parent != null)
                _originalFromParent = target.position - parent.CurrentPosition;

            _target = target;
            _parent = parent;

            _angularVelocity = Vector3.zero;
            _localRotation = Vector3.zero;

            // Mass grows linearly with rank, so a rank 3 joint is three times as heavy and turns
            // more slowly.
            _mass = 1 * rank;
        }

        public Vector3 TranslationForce
        {
            get { return _translationForce; }
        }

        public Vector3 AngularForce
        {
            get { return _angularForce; }
        }

        public Vector3 AngularVelocity
        {
            get { return _angularVelocity; }
        }

        public Vector3 CurrentPosition
        {
            get { return _target.position; }
        }

        public BranchJoint Child
        {
            get { return _child; }
            set { _child = value; }
        }

        public Vector3 ParentPosition
        {
            get
            {
                if (_parent != null)
                    return _parent.CurrentPosition;

                return _target.position;
            }
        }

        internal void CalculateForces()
        {
            // Recursing first lets the child's along-link force reach _localForce before it is
            // split below.
            if (_child != null)
                _child.CalculateForces();

            if (_parent != null)
            {
                Vector3 localVector = _target.position - _parent.CurrentPosition;
                float localDistance = localVector.magnitude;
                localVector.Normalize();

                // Example: with the link along (0,1,0) and a force of (1,2,0), the projection is
                // 2, giving a translation of (0,2,0) and an angular force of (1,0,0).
                var projRatio = Vector3.Dot(localVector, _localForce);
                _translationForce = localVector * projRatio;
                _angularForce = _localForce - _translationForce;

                _parent.AddToLocalForce(_translationForce);
            }
        }

        public void AddToLocalForce(Vector3 force)
        {
            _localForce += force;
        }

        internal void ResetLocalForce()
        {
            _localForce = Vector3.zero;
        }

        internal void Move(Vector3 parentRotation, float deltaTime, float damping, float rigidity)
        {
            if (_parent != null)
            {
                Vector3 localVector = _target.position - _parent.CurrentPosition;
                float localDistance = localVector.magnitude;

                //update local rotation
                float I = localDistance * localDistance * _mass;
                Vector3 localTorque = Vector3.Cross(localVector, _angularForce);
                Vector3 localAlpha = localTorque / I;

                //current calculation equation
                _localRotation += _angularVelocity * deltaTime + 0.5f * localAlpha * deltaTime * deltaTime;

                //update angular velocity
                _angularVelocity += localAlpha * deltaTime;
                // Damping acts as a per-second factor: 0.5 at deltaTime 0.1 gives about 0.933 per
                // step.
                _angularVelocity *= Mathf.Pow(damping, deltaTime);

                //simulate spring force
                _angularVelocity -= _localRotation * Mathf.Pow(rigidity, deltaTime);

                //update current position
                Vector3 currentRot = _localRotation + parentRotation;
                float currentAngle = currentRot.magnitude;
                currentRot.Normalize();

                // Below 0.01 rad the axis is unreliable, so the rest offset is used unrotated.
                if (Mathf.Abs(currentAngle) > 0.01)
                {
                    float sinVal = Mathf.Sin(currentAngle);
                    float cosVal = Mathf.Cos(currentAngle);
                    float oneMinusCosVal = 1 - cosVal;

                    //calculate rotation matrix
                    Matrix4x4 rotMatrix = Matrix4x4.identity;
                    rotMatrix.m00 = (cosVal + currentRot.x * currentRot.x * oneMinusCosVal);
                    rotMatrix.m01 = (currentRot.x * currentRot.y * oneMinusCosVal - currentRot.z * sinVal);
                    rotMatrix.m02 = (currentRot.x * currentRot.z * oneMinusCosVal + currentRot.y * sinVal);

                    rotMatrix.m10 = (currentRot.x * currentRot.y * oneMinusCosVal + currentRot.z * sinVal);
                    rotMatrix.m11 = (cosVal + currentRot.y * currentRot.y * oneMinusCosVal);
                    rotMatrix.m12 = (currentRot.y * currentRot.z * oneMinusCosVal - currentRot.x * sinVal);

                    rotMatrix.m20 = (currentRot.x * currentRot.z * oneMinusCosVal - currentRot.y * sinVal);
                    rotMatrix.m21 = (currentRot.y * currentRot.z * oneMinusCosVal + currentRot.x * sinVal);
                    rotMatrix.m22 = (cosVal + currentRot.z * currentRot.z * oneMinusCosVal);

                    rotMatrix.m33 = 1;

                    // The parent has already moved this step, because Move goes from the root
                    // outward.
                    _target.position = _parent.CurrentPosition + rotMatrix.MultiplyVector(_originalFromParent);
                }
                else
                {
                    _target.position = _parent.CurrentPosition + _originalFromParent;
                }
            }

            if (_child != null)
                _child.Move(_localRotation + parentRotation, deltaTime, damping, rigidity);
        }
    }
}
