/*
 * Stores time-stamped stick samples in a queue and averages them over time windows. Record appends
 * a sample, then drops samples older than the retention period before the given time. GetDir
 * treats neighbouring samples as linear segments and weights each segment's midpoint value by its
 * share of the window. GetNudge walks the same segments to find when half of that average's length
 * has built up, and GetAngle turns a direction into radians.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character {
	
	public class AxisHistory	{
	

		class AxisData{
			public float Time;
			public Vector2 Direction;
			
			public AxisData(Vector2 dir, float time){
				Time = time;
				Direction = dir;
			}
		}
		
		public float _retentionPeriod = 1f; //By default store last 1 sec data
		
		Queue<AxisData> _recordings = new Queue<AxisData>();
		
		public AxisHistory(float retentionPeriod){
			_retentionPeriod = retentionPeriod;
		}
		
		public Vector2 GetDir(float t) {
			return GetDir(t, t);
		}

		public float GetNudge( float t1, float t2 ) {
			Vector2 dir = GetDir( t1, t2 );
			float dirMag = dir.magnitude;
			// A near-zero average or a reversed window yields -1, meaning no nudge.
			if( dirMag < 0.05f || t2 < t1 ) {
				return -1;
			}
			else {
				AxisData prev = null;
				Vector2 newDir = new Vector2();
				foreach (AxisData input in _recordings)	{
					if( prev != null ) {
						if(input.Time < t1 || prev.Time > t2) {
							prev = input;
							continue;
						}
						float a1 = Math.Max (prev.Time, t1);
						float a2 = Math.Min (input.Time, t2);
						Vector2 u = prev.Direction;
						Vector2 dif = input.Direction - u;
						float alpha = (0.5f*(a1+a2)-prev.Time)/(input.Time-prev.Time);
						Vector2 v = u+alpha*dif;
						float k = (a2-a1)/(t2-t1);
						Vector2 add = k*v;
						if( (newDir + add).magnitude > 0.5f * dirMag ) {
							float toAdd = 0.5f * dirMag - newDir.magnitude;
							float lenOfTime = a1 + (a2-a1)*(toAdd/add.magnitude);
							return lenOfTime;
						}
						else {
							newDir += add;
						}
					}
					prev = input;
				}
			}
			
			return -1;
		}

		public Vector2 GetDir(float t1, float t2)
		{
			AxisData prev = null;
			Vector2 v = new Vector2();
			foreach (AxisData input in _recordings)
            {
				if (prev != null)
				{
					if(input.Time < t1 || prev.Time > t2)
					{
						prev = input;
						continue;
					}
					float a1 = Math.Max(prev.Time, t1);
					float a2 = Math.Min (input.Time, t2);
					Vector2 u = prev.Direction;
					Vector2 dif = input.Direction - u;
					// Example: samples at 0 and 1 with window 0.5 to 2 give a1 0.5, a2 1, alpha
					// 0.75, and a weight k of 0.5/1.5, about 0.33.
					float alpha = (0.5f*(a1+a2)-prev.Time)/(input.Time-prev.Time);
					Vector2 v2 = u+alpha*dif;
					if (t2 > t1)
					{
						float k = (a2-a1)/(t2-t1);
						v += k*v2;
					}
					else
					{
						// With t2 not after t1 this acts as a point query and returns the
						// interpolated value of the first segment reached; if none is reached, the
						// result is zero.
						return v2;
					}
				}
				prev = input;
			}
			return v;
		}
		
		public float GetAngle(float t) {
			Vector2 v = GetDir( t );
			return Mathf.Atan2( v.x, v.y );
		}

		public float GetAngle(float t1, float t2)
		{
			Vector2 v = GetDir( t1, t2 );
			return Mathf.Atan2( v.x, v.y );
		}
		
		public void Clear(){
			_recordings.Clear();
		}
		
		public void Record(Vector2 stick, float time){
			_recordings.Enqueue(new AxisData(stick, time));
			DropObsoleteEntries(time);
		}
		
		void DropObsoleteEntries(float time){
			while(_recordings.Count > 0 && _recordings.Peek().Time < time - _retentionPeriod)
				_recordings.Dequeue();
		}
	}
}
