/*
 * Spins a joint at DRX, DRY and DRZ degrees per second while OverrideRotation is set, using a
 * clone made in Awake as the rest pose.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class BoneRotation : MonoBehaviour
    {
        public Transform Joint;
        private Transform _myJoint;

        public bool OverrideRotation;
        public float DRX;
        private float _RX = 0;
        public float DRY;
        private float _RY = 0;
        public float DRZ;
        private float _RZ = 0;

        void Awake()
        {
            _myJoint = Object.Instantiate(Joint) as Transform;
        }

        public void LateUpdate()
        {
            if (OverrideRotation)
            {
                // Resetting to the rest pose first makes Rotate apply the accumulated angles once,
                // instead of adding them to last frame's result.
                Joint.localRotation = _myJoint.localRotation;

                var FT = Time.deltaTime;
                _RX = (_RX + FT * DRX) % 360;
                _RY = (_RY + FT * DRY) % 360;
                _RZ = (_RZ + FT * DRZ) % 360;

                Joint.Rotate(_RX, _RY, _RZ, Space.Self);
            }
        }
    }
}
