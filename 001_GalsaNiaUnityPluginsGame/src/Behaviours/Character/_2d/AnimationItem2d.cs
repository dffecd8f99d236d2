/*
 * Serializable 2D animation frame: a sprite, its display duration and a flip flag.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character._2d
{
	[Serializable]
	public class AnimationItem2d
	{
		public Sprite sprite;
		public float duration;
		public bool flipped = false;

		public AnimationItem2d ()
		{
		}
	}
}
