/*
 * Moves a vector toward a target in a straight line by at most a fixed distance per second,
 * stopping exactly on the target instead of overshooting.
 */
namespace GalsaNia.UnityPlugins.Game.Util
{
	using System;
	using UnityEngine;

	public class ContinuousVector3
	{
		public Vector3 _value;
		private float _changePerSecond = 5f;

		public ContinuousVector3(Vector3 value, float cps = 1f)
		{
			this._changePerSecond = cps;
			this._value = value;
		}

		public void Change(Vector3 value, float deltaTime)
		{
			this.Change(value, deltaTime, this._changePerSecond);
		}

		public void Change(Vector3 value, float deltaTime, float changePerSecond)
		{
			Vector3 vector = value - this._value;
			if (vector.magnitude > 0f)
			{
				float num = vector.magnitude;
				// From (0,0,0) toward (3,0,4) with rate 2 and delta 1, the step is 2, giving
				// (1.2,0,1.6).
				num = Math.Min(deltaTime * changePerSecond, Math.Abs(num));
				this._value += vector.normalized * num;
			}
		}

		public void Set(Vector3 value)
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

		public Vector3 Value
		{
			get
			{
				return this._value;
			}
		}
	}
}
