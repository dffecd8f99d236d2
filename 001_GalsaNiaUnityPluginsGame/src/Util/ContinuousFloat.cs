/*
 * Moves a float toward a target by at most a fixed rate per second, without overshooting, and
 * keeps it within optional minimum and maximum bounds.
 */
namespace GalsaNia.UnityPlugins.Game.Util
{
	using System;
	using UnityEngine;

	public class ContinuousFloat
	{
		public float _value;
		/// <summary>
		/// The default of 5 is overwritten by both constructors.
		/// </summary>
		private float _changePerSecond = 5f;
		private float _minValue = float.MinValue;
		private float _maxValue = float.MaxValue;

		public ContinuousFloat(float value, float cps = 1f)
		{
			this._changePerSecond = cps;
			this._value = value;
		}

		public ContinuousFloat(float value, float cps, float min, float max)
		{
			this._changePerSecond = cps;
			this._value = value;
			this._minValue = min;
			this._maxValue = max;
		}

		public void Change(float value, float deltaTime)
		{
			this.Change(value, deltaTime, this._changePerSecond);
		}

		public void Change(float value, float deltaTime, float changePerSecond)
		{
			float num = value - this._value;
			// The step is the smaller of rate times delta and the remaining gap, signed toward the
			// target. From 0 toward 10 with rate 4 and delta 0.5, the value becomes 2.
			this._value += Math.Min(deltaTime * changePerSecond, Math.Abs(num)) * Mathf.Sign(num);
			// Clamping follows the step, so a target outside the bounds stops at the bound.
			this._value = Mathf.Clamp(this._value, this._minValue, this._maxValue);
		}

		public void Set(float value)
		{
			this._value = value;
		}

		public float ChangePerSecond
		{
			get
			{
				return this._changePerSecond;
			}
			set
			{
				this._changePerSecond = value;
			}
		}

		public float MaxValue
		{
			get
			{
				return this._maxValue;
			}
			set
			{
				this._maxValue = value;
			}
		}

		public float MinValue
		{
			get
			{
				return this._minValue;
			}
			set
			{
				this._minValue = value;
			}
		}

		public float Value
		{
			get
			{
				return this._value;
			}
		}
	}
}
