/*
 * Two followers that move a value toward a target, with a speed shaped by how far away the target
 * is. ZoneChase turns distance into a desired speed: zero inside DeadZone, CapSpeed from CapZone
 * on, and a smooth ramp between. It eases its current speed toward that speed at the rate Agility
 * and then moves the value. AngularZoneChase does the same with the angle between target and value
 * as seen from Viewer, then converts its angular speed into a linear speed along the straight line
 * to the target. Setting Value on either jumps there and resets the speed to zero.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    /// <summary>
    /// Verfolgt ein Ziel und ist in einer Tote-Zone bzw. in einer Zone mit maximaler Geschwindigkeit.
    /// </summary>
    public class ZoneChase
    {
        /// <summary>
        /// Distances up to DeadZone ask for no movement; distances of CapZone or more ask for
        /// CapSpeed.
        /// </summary>
        public float DeadZone = 0.5f;
        public float CapZone = 1f;
        public float CapSpeed = 2f;
        public float Agility = 20f;
        protected Vector3 _value = Vector3.zero;
        ContinuousVector3 _speed = new ContinuousVector3(Vector3.zero, 1);


        public Vector3 Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Resetting the speed keeps a direct assignment from carrying momentum into the
                // next Chase.
                _value = value;
                _speed.Set(Vector3.zero);
            }
        }

        public Vector3 SpeedVector
        {
            get { return _speed.Value; }
        }

        public void Chase(Vector3 target, float deltaTime)
        {
            _speed.Change(CalculateChaseSpeed(target), deltaTime, Agility);
            // The speed is updated before the step, so this frame's move already uses the eased
            // speed.
            _value += _speed.Value * deltaTime;
        }

        public void DeltaChase(Vector3 delta, float deltaTime)
        {
            // A zero delta is not normalized and is passed on as a zero desired speed.
            if (delta.magnitude > 0f)
            {
                var speed = SmoothStep(DeadZone, CapZone, delta.magnitude) * CapSpeed;
                delta = delta.normalized * speed;
            }

            _speed.Change(delta, deltaTime, Agility);
            _value += _speed.Value * deltaTime;
        }

        protected Vector3 CalculateChaseSpeed(Vector3 target)
        {
            var distance = target - _value;
            // The magnitude check avoids normalizing a zero vector; a target exactly at the value
            // gives zero speed.
            if (distance.magnitude > 0f)
            {
                // With the default zones, a distance of 0.75 gives x = 0.5, a SmoothStep of 0.5
                // and a desired speed of 1 toward the target.
                var speed = SmoothStep(DeadZone, CapZone, distance.magnitude) * CapSpeed;
                distance = distance.normalized * speed;
            }

            return distance;
        }

        protected float SmoothStep(float min, float max, float value)
        {
            // Quintic smoothstep 6x^5 - 15x^4 + 10x^3 on x clamped to 0..1, flat at both ends; min
            // and max must differ.
            float x = Mathf.Clamp01((value - min) / (max - min));
            return x * x * x * (x * (x * 6f - 15f) + 10f);
        }
    }

    /// <summary>
    /// Verfolgt ein Ziel und ist in einer Tote-Zone bzw. in einer Zone mit maximaler Geschwindigkeit.
    /// Hierbei wird ein Winkel zugrunde gelegt
    /// </summary>
    public class AngularZoneChase
    {
        /// <summary>
        /// Point the angle is measured from; target and value are compared as directions from here.
        /// </summary>
        public Vector3 Viewer;
        /// <summary>
        /// These zones are in degrees, because they are compared with the result of Vector3.Angle.
        /// </summary>
        public float DeadZone = 2.5f;
        public float CapZone = 10f;
        public float CapSpeed = 10f;
        protected Vector3 _value = Vector3.zero;
        protected ContinuousFloat _chaseSpeedAngle = new ContinuousFloat(0, 1);


        public Vector3 Value
        {
            get { return _value; }

            set
            {
                _value = value;
                _chaseSpeedAngle.Set(0f);
            }
        }


        public void Chase(Vector3 target, float deltaTime)
        {
            Vector3 speed = CalculateChaseSpeed(target, deltaTime);
            _value += speed * deltaTime;
        }

        protected Vector3 CalculateChaseSpeed(Vector3 target, float deltaTime)
        {
            Vector3 view = target - Viewer;
            Vector3 dir1 = view.normalized;
            Vector3 dir2 = (Value - Viewer).normalized;

            float angle = Vector3.Angle(dir2, dir1);

            var speed = SmoothStep(DeadZone, CapZone, angle);



            // The easing rate falls as the angular speed rises. With CapSpeed 10 it is 15 at rest
            // and 5 once the angular speed reaches CapSpeed.
            float agility = 1.5f * CapSpeed - _chaseSpeedAngle.Value;
            _chaseSpeedAngle.Change(speed * CapSpeed, deltaTime,agility);


            var diff = target - Value;
            // Below 0.05 the angular speed counts as stopped. A zero distance or zero angle also
            // returns zero, so the division below never divides by zero.
            if (diff.magnitude > 0 && angle > 0 && _chaseSpeedAngle.Value > 0.05f)
            {

                // Distance per degree times angular speed gives the linear speed. For example, 10
                // units over 20 degrees at 10 degrees per second moves 5 units per second, which
                // closes the gap in 2 seconds.
                var final_speed = _chaseSpeedAngle.Value * (diff.magnitude / angle);
                return diff.normalized * final_speed;
            }
            else
            {
                return Vector3.zero;
            }
        }

        protected float SmoothStep(float min, float max, float value)
        {
            float x = Mathf.Clamp01((value - min) / (max - min));
            return x * x * x * (x * (x * 6f - 15f) + 10f);
        }
    }

}
