/*
 * Eases a single float along cubic ease-in-out curves. EaserBase advances normalized time by
 * deltaTime divided by duration, clamped at 1, and marks itself finished once it reaches 1.
 * ContinuesEaser updates all of its easers on every frame and adds each one's increment to a
 * running Current. It removes finished easers, calls its listener on each update while easing, and
 * fires OnEaseDone once the last easer is gone.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public static class EaseUtil
	{
		class EaserBase
		{
			float _from = -1;
			float _to = -1;
			float _duration = -1;
			
			float _current = -1;
			float _last = -1;
			float _time = -1;
			
			public EaserBase(float from, float to, float duration) {
				_from = from;
				_to = to;
				_duration = duration;
				
				// _last starts at _from, so the first Delta read gives the change from the start
				// value.
				_current = _last = _from;
				_time = 0;
			}
			
			public float From { get { return _from; } }
			public float To { get { return _to; } }
			
			public float Current { get { return _current; } }
			
			public float Delta
			{
				get
				{
					// Reading Delta consumes it: it returns the change since the previous read and
					// resets the baseline, so it must be read exactly once per Update.
					float result = _current - _last;
					_last = _current;
					return result;
				}
			}
			
			
			public bool Update(float deltaTime) {
				if(_time != -1) {
					// With duration 2 and deltaTime 0.5, each call adds 0.25. After four calls
					// _time reaches 1, _current equals _to and _time becomes -1, so the fifth call
					// returns false.
					_time += deltaTime * (1/_duration);
					_time = System.Math.Min( _time, 1);
					
					if(_time <= 1) {
						_current = cubicInOut(_from, _to, _time);
						if(_time == 1) {
							_time = -1;
						}
						return true;
					}
				}
				
				return false;
			}
			
			private float cubicInOut(float a, float b, float t) {
				// Smoothstep 3t²−2t³: t 0.5 gives the midpoint, and the slope is zero at both
				// ends.
				return a + (b-a) * (-2*t*t*t + 3*t*t);
			}
		}
	
		public class ContinuesEaser
		{
			private List<EaserBase> _easers = new List<EaserBase>();
			private float _current;
			private float _last_to;
			
			public float Current { get { return _current; } }
			public float To { get { return _last_to; } }
			
			private System.Action<ContinuesEaser> _easerListener;
			public EventUtil<System.Action<ContinuesEaser>> OnEaseDone = new EventUtil<System.Action<ContinuesEaser>>();
			public EventUtil<System.Action<ContinuesEaser>> OnEaseCanceled = new EventUtil<System.Action<ContinuesEaser>>();
			
			public ContinuesEaser(System.Action<ContinuesEaser> easerListener)
			{
				_easerListener = easerListener;
			}
			
			public bool IsEasing()
			{
				return _easers.Count > 0;
			}
			
			public bool Update( float deltaTime )
			{
				if(_easers.Count > 0) {
					for(int i=0; i<_easers.Count; ++i) {
						EaserBase easer = _easers[i];
						if(easer.Update(deltaTime) == true) {
							_current += easer.Delta;
						} else {
							_easers.Remove( easer );
							if( _easers.Count == 0 ) {
								// When the last easer finishes, Current snaps to the last target,
								// which absorbs float drift from summing deltas.
								_current = _last_to;
							}
						}
					}
					
					_easerListener( this );
					if( _easers.Count == 0 ) {
						OnEaseDone.Invoke( this );
					}
					return true;
				}
				
				return false;
			}
			
			public void Cancel()
			{
				// The event fires before the easers are cleared, so listeners still see IsEasing
				// as true. Current stays where it stopped and To keeps the last target.
				OnEaseCanceled.Invoke( this );
				_easers.Clear();
			}
			
			public void Ease(float to, float duration)
			{
				// When idle, this starts from 0; when already easing, the segment starts from the
				// previous target.
				Ease(0, to, duration);
			}
			
			public void Ease(float from, float to, float duration)
			{
				if(_easers.Count > 0) {
					// The new segment runs alongside the existing ones instead of after them, and
					// the from argument is ignored. Each easer adds only its own increments, so
					// the sum ends at the newest target. For example, easing 0 to 10 and then
					// calling Ease(20) adds a 10 to 20 easer whose deltas stack on those still
					// left.
					_easers.Add( new EaserBase(_last_to, to, duration) );
				} else {
					_current = from;
					_easers.Add( new EaserBase(from, to, duration) );
				}
				
				_last_to = to;
			}
		}
	}
}
