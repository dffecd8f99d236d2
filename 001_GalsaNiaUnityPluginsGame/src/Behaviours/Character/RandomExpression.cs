/*
 * Swings a value toward its maximum while the countdown is positive and back toward its minimum
 * between random pauses.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	public class RandomExpression : ContinuousFloat
	{
		public float Frequency = 0.1f;
		public float Duration;
		private float countdown;

		public RandomExpression() : base(0, 1, 0, 1)
		{}

		public void Update(float deltaTime)
		{
			countdown += deltaTime;
			if (countdown > 0 && Frequency > 0)
			{
				Change(MaxValue, deltaTime);

				if(Value == MaxValue && countdown > Duration)
				{
					// With Frequency 0.1, the countdown restarts between -2.6 and -15.1 s.
					countdown = -Frequency - UnityEngine.Random.Range(0.25f, 1.5f) / Frequency;
				} 
			}
			else
			{
				Change(MinValue, deltaTime);
			}
		}
	}
}
