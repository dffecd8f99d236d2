/*
 * Holds the DrunkenPunch minigame's tunable assets as a Unity asset: target size, cursor textures
 * for off and on target, and target texture sets that are looked up by name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Minigames.DrunkenPunch
{
	public class DrunkenPunchSettings : ScriptableObject
	{
		[Serializable]
	    public class Target
	    {
			public string Name = "Default";
			public Texture Texture;
			public Texture Base;
			public Texture FX;
			public Texture Typo;
		}
		
		public float TargetWidth;
	    public float TargetHeight;
		public Texture Cursor;
		public Texture CursorOnTarget;
	    public List<Target> Targets = new List<Target>();
	}
}
