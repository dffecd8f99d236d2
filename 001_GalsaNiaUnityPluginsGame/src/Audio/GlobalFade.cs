/*
 * Holds a volume that can be set at once with Set or faded linearly to a target with Move. The
 * fade advances only when AddTime is called with elapsed seconds, and CurrentVolume returns the
 * latest value.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio
{
    public class GlobalFade
    {

        private float _currentVolume;

        private float _startVolume;
        private float _targetVolume;

        private float _time;
        private float _currentTime;

        private bool _enabled;

        public GlobalFade(float start)
        {
            _currentVolume = start;

            _startVolume = start;
            _currentTime = 0;

            _enabled = false;
        }

        public void Set(float value)
        {
            // Setting a value also stops any running fade, so the value is not overwritten by the
            // next AddTime.
            _currentVolume = value;
            _enabled = false;
        }

        public void Move(float value, float time)
        {
            // A fade starts from the current value, so a Move issued mid-fade carries on from
            // wherever the previous fade reached.
            _startVolume = _currentVolume;
            _targetVolume = value;
            
            _time = time;
            _currentTime = 0;

            _enabled = true;
        }

        public void AddTime(float deltaTime)
        {
            if (_enabled)
            {
                _currentTime += deltaTime;

                // Example: from 1, Move(0, 2), then AddTime(0.5) gives 0.75. Once the total passes
                // 2 s, the volume snaps to exactly 0 and the fade stops.
                if (_currentTime > _time)
                {
                    _currentVolume = _targetVolume;
                    _enabled = false;
                }
                else
                {
                    _currentVolume = Mathf.Lerp(_startVolume, _targetVolume, _currentTime/_time);
                }
            }
        }

        public float CurrentVolume
        {
            get
            {
                return _currentVolume;
            }
        }
        

    }
}
