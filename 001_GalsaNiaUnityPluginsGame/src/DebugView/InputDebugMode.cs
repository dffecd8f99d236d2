/*
 * Displays the input manager's main vector, secondary vector and trigger axis as labels inside a
 * background-styled vertical box. Update does nothing because the labels read live values each GUI
 * pass.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	/// <summary>
	/// Displays ingame input settings.
	/// </summary>
	public class InputDebugMode : DebugMode
	{
		public override string Name
		{
			get
			{
	            return "Input";
			}
		}
		
		public override string Description 
		{
			get
			{
				return "";
			}
		}
		
		public InputDebugMode(DebugView view) : base(view)
		{
			
		}
		
		public override void Update ()
		{
		}
		
		public override void PrintContent ()
		{
			UnityEngine.GUILayout.BeginVertical(GetBackgroundStyle());
			
			GUILayout.Label("Main:\n"+View.Application.InputManager.MainVector);
			GUILayout.Label("Secondary:\n"+View.Application.InputManager.SecondaryVector);
			GUILayout.Label("Trigger:\n"+View.Application.InputManager.TriggerAxis);
			
			UnityEngine.GUILayout.EndVertical();
		}
	}
}
