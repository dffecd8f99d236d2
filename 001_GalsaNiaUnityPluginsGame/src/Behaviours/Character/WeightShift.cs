/*
 * Drives a weight-shift value toward a target for a set time and then back toward zero. Both the
 * value and its rate of change are ContinuousFloat instances. The rate is eased toward the base
 * speed times the remaining distance, using Agility as the rate's ChangePerSecond, and the value
 * then moves at that rate. Shift sets the target, speed and duration and restarts the timer; Relax
 * ends the hold at once.
 */
using System;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public class WeightShift
    {
        ContinuousFloat _weightShift = new ContinuousFloat(0.0f, 1.0f);
        ContinuousFloat _weightShiftSpeed = new ContinuousFloat(0, 1);
        float _time = 0.0f;
        float _baseSpeed = 0.0f;
        float _shiftTarget = 0.0f;
        float _duration = 0.0f;

        public WeightShift(float agility)
        {
            _weightShiftSpeed.ChangePerSecond = agility;
        }

        public float Value { get { return _weightShift.Value; } }

        public float Agility
        {
            get { return _weightShiftSpeed.ChangePerSecond; }
            set { _weightShiftSpeed.ChangePerSecond = value; }
        }

        public void Update(float dt)
        {
            _time += dt;
            if (_time < _duration)
            {
                // The desired speed grows with the distance left: a base of 2 with the value at
                // 0.2 and a target of 0.7 gives 1.0.
                var target = _baseSpeed * Math.Abs(_shiftTarget - _weightShift.Value);
                _weightShiftSpeed.Change(target, dt);
                _weightShift.Change(_shiftTarget, dt, _weightShiftSpeed.Value);
            }
            else
            {
                var target = _baseSpeed * Math.Abs(_weightShift.Value);
                _weightShiftSpeed.Change(target, dt);

                _weightShift.Change(0, dt, _weightShiftSpeed.Value);
            }
        }

        public void Shift(float target, float speed, float duration)
        {
            _time = 0.0f;
            _shiftTarget = target;
            _duration = duration;
            _baseSpeed = speed;
        }

        public void Relax(float speed)
        {
            // A zero duration sends the next Update into the return-to-zero branch. The timer is
            // not reset here.
            _duration = 0.0f;
            _baseSpeed = speed;
        }
    }
}
