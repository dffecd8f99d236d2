/*
 * Unity asset of marble display settings that the minigame loads as a resource and hands to every
 * marble it spawns.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
	public class PickingStonesSettings : ScriptableObject {
    
		[System.Serializable]
		public class MarbleState{
        
			public string Name    = "Default";
			public Texture Texture = null;
        
		}
    
    
		/// <summary>
		/// Each entry pairs a state name with a texture.
		/// </summary>
		public List<MarbleState> StateTextures = new List<MarbleState>();
    
		public int MarbleHeight                = 110;
		public int MarbleWidth                 = 110;
	}
}
