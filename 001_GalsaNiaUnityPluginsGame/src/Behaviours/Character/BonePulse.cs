/*
 * Makes two joints pulse by setting each one's local scale every frame to 1 plus a sine wave times
 * Strength. JointB's wave is shifted by PhaseOffset, so the two joints swell out of step.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class BonePulse : MonoBehaviour
    {
        public Transform JointA;
        private Transform _myJointA;
        public Transform JointB;
        private Transform _myJointB;

        private float _T;
        public float Speed;
        public float PhaseOffset;
        public float Strength;

        void Awake()
        {
            _myJointA = Object.Instantiate(JointA) as Transform;
            _myJointB = Object.Instantiate(JointB) as Transform;
        }

        public void LateUpdate()
        {
            var FT = Time.deltaTime;
            // Wrapping the phase at 2π keeps the sine input small. With Strength 0.2, each scale
            // swings between 0.8 and 1.2.
            _T = (_T + FT * Speed) % (2 * Mathf.PI);

            JointA.localScale = _myJointA.localScale;
            JointB.localScale = _myJointB.localScale;

            var FA = Mathf.Sin(_T) * Strength;
            JointA.localScale = new Vector3(1 + FA, 1 + FA, 1 + FA);

            var FB = Mathf.Sin(_T + PhaseOffset) * Strength;
            JointB.localScale = new Vector3(1 + FB, 1 + FB, 1 + FB);
        }
    }
}
