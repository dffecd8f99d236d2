/*
 * Input actions as bit flags, each a distinct power of two from 1 to 8192, so several actions can
 * be combined in one value and tested with bitwise operations.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
	[Flags]
	public enum InputAction
	{
		MainAction					= 1,
		SecondaryAction				= 2,
		SelectAction				= 4,

		EscapeAction				= 8,
		BackAction					= 16,

		PreviousAction				= 32,
		NextAction					= 64,

		InvetoryAction				= 128,
		NotebookAction				= 256,

		HotspotAction               = 512,

		NextPlayerActon				= 1024,
		PreviousPlayerAction		= 2048,

		BugreportAction				= 4096,

		SwitchScreensAction			= 8192
	}	
}
