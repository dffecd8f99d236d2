/*
 * Stores timestamped samples in a queue, oldest first, trimmed to the retention period, and reads
 * them back as a piecewise-linear curve. GetMean averages that curve over a time window;
 * FocusController uses it to compare recent audio loudness against earlier loudness.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	class ValueHistory
	{
		public float _retentionPeriod = 1.0f;
		private Queue<ValueData> _recordings = new Queue<ValueData>();


		public ValueHistory(float retentionPeriod)
		{
			_retentionPeriod = retentionPeriod;
		}

		public float GetValue(float t)
		{
			return GetMean(t, t);
		}

		/// <summary>
		/// Weights each neighbouring pair's segment that overlaps [t1, t2] by overlap/(t2 - t1),
		/// using the line's value at the middle of the overlap. For example, samples (0, 0) and (1,
		/// 2) over [0.5, 1] give 1.5. Unsampled parts of the window count as zero, fewer than two
		/// samples return 0, and t1 == t2 returns the interpolated value.
		/// </summary>
		public float GetMean(float t1, float t2)
		{
			ValueData prev = null;
			
			float mean = 0;
			foreach (ValueData current in _recordings)
			{
				if(prev != null)
				{
					if(current.Time < t1 || prev.Time > t2)
					{
						prev = current;
						continue;
					}
					
					float interStart = Math.Max(prev.Time, t1);
					float interEnd = Math.Min(current.Time, t2);
					
					float prevVal = prev.Value;
					float val = current.Value - prevVal;

					float linDiff0 = (0.5f * (interStart + interEnd) - prev.Time)
						/ (current.Time - prev.Time);
					
					float interMean = prevVal + (linDiff0 * val);
					
					if(t2 > t1)
					{
						float factor = (interEnd - interStart) / (t2 - t1);
						mean += factor * interMean;
					}
					else
					{
						return interMean;
					}
				}
				prev = current;
			}
			return mean;
		}

		/// <summary>
		/// Current and Average need at least one recording, since Last and First throw on an empty
		/// queue.
		/// </summary>
		public float Current
		{
			get
			{
				return GetValue(_recordings.Last().Time);
			}
		}


		public float Average
		{
			get 
			{
				return GetMean(_recordings.First().Time, _recordings.Last().Time);
			}
		}
		
		public float Max
		{
			get
			{
				return (_recordings.Count() > 0) ? (_recordings.OrderByDescending(vd => vd.Value).First().Value) : 0.0f;
			}
		}

		public float Min
		{
			get
			{
				return (_recordings.Count() > 0) ? (_recordings.OrderBy(vd => vd.Value).First().Value) : 0.0f;
			}
		}

		public void Clear()
		{
			_recordings.Clear();
		}

		public void Record(float value)
		{
			ValueData newData = new ValueData(value, Time.timeSinceLevelLoad);

			// Only strictly newer times are accepted, which keeps the queue sorted and the divisor
			// in GetMean above zero.
			if(_recordings.Any() && newData.Time <= _recordings.Last ().Time)
			{
				ValueData last = _recordings.Last ();
				string a = last.Time.ToString("0.00000");
				string b = newData.Time.ToString("0.00000");
				Debug.LogError("Dropping ValueData. " + a + " <= " + b);
				return;
			}
			_recordings.Enqueue(newData);
			DropObsoleteEntries(Time.timeSinceLevelLoad);
		}

		private void DropObsoleteEntries(float time)
		{
			while (_recordings.Count > 0 && _recordings.Peek().Time < (time - _retentionPeriod))
			{
				_recordings.Dequeue();
			}
		}

		class ValueData 
		{
			public float Time;
			public float Value;

			public ValueData(float value, float time)
			{
				Time = time;
				Value = value;
			}
		}
	}
}
