/*
 * Rolls each wheel bone to match how far it travelled along the object's forward axis. Update
 * records each bone's position, and LateUpdate turns the forward part of its displacement since
 * then into degrees about the bone's local x axis. Start retunes path steering for this avatar.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    [System.Serializable]
    public class WheelEntry
    {
        public Transform Bone;
        public float Diameter;

        public float Angle;
        public Vector3 Pos;
    }

    public class RoboController : AvatarController
    {
        public List<WheelEntry> WheelSet = new List<WheelEntry>();

        override public void Start() {
            base.Start();

            _pathSteering.RampUpDistance = 0.2f;
            _pathSteering.MinSpeed = 0.5f;
            _pathSteering.StopDistance = .15f;
            _pathSteering.ReduceSpeedWhenOffPath = false;
        }

        override public IMecaWrapper CreateMecaWrapper() {
            return new SimpleMecaWrapper();
        }

        public override void Update() {
            base.Update();

            foreach (var WE in WheelSet) {
                WE.Pos = WE.Bone.position;
            }
        }

        public void LateUpdate() {
            var FPos = gameObject.transform.forward;

            foreach (var WE in WheelSet) {
                var FD = WE.Bone.position - WE.Pos;
                var FC = Vector3.Dot(FD, FPos);

                // Distance over circumference, times 360: moving 0.1 units on a 0.5-diameter wheel
                // gives 0.1×360/(π×0.5) ≈ 22.9°.
                var FR = (FC) * 360 / (Mathf.PI * WE.Diameter);

                // DeltaAngle keeps the accumulated angle within -180 to 180.
                WE.Angle = Mathf.DeltaAngle(0, WE.Angle + FR);

                WE.Bone.localRotation = Quaternion.AngleAxis(WE.Angle, Vector3.right);
            }
        }
    }
}
