using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	using UnityPlugins.Game.SceneObjects.Pathing;

	/// <obsolte> DEPRECATED - DO NOT USE IN BOUT2</obsolte>	
	[Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
	public enum MotionCompleteResult
	{
		/// <summary>
		/// Motion got successfully completed
		/// </summary>
		Done,

		/// <summary>
		/// The motion got canceld whilst progress
		/// </summary>
		Canceled,

		/// <summary>
		/// The motion could not get performed due to errors within preparation
		/// </summary>
		Impossible
	}

}
