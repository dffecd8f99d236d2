/*
 * Maps keyboard and mouse input to game actions for desktop play. Update assigns each action its
 * key or mouse button every frame after the base update. The main vector prefers arrow-key presses
 * from this frame and otherwise uses the analog axes named "Axis 1" and "Axis 2"; the trigger
 * reads "Axis 3" and the secondary vector is always zero.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
	public class ClassicInputProvider : AbstractInputProvider
	{
		public override void Update()
		{
			base.Update ();
			MapAction(InputAction.MainAction, KeyCode.Mouse0);
			MapAction(InputAction.SecondaryAction, KeyCode.Mouse1);
			MapAction(InputAction.InvetoryAction, KeyCode.Mouse2);
			
			MapAction(InputAction.SelectAction, KeyCode.Return);
			MapAction(InputAction.EscapeAction, KeyCode.Escape);
			MapAction(InputAction.BackAction, KeyCode.Backspace);

			MapAction(InputAction.NextAction, KeyCode.RightArrow);
			MapAction(InputAction.PreviousAction, KeyCode.LeftArrow);

			MapAction(InputAction.NextPlayerActon, KeyCode.PageUp);
			MapAction(InputAction.PreviousPlayerAction, KeyCode.PageDown);
			MapAction(InputAction.HotspotAction, KeyCode.Space);

			MapAction(InputAction.NotebookAction, KeyCode.N);
			MapAction(InputAction.BugreportAction, KeyCode.F12);
		}

		public override Vector2 GetMainVector()
		{
			Vector2 vector = Vector2.zero;

			// GetKeyDown only fires on the frame a key goes down, so held keys yield one step: Up
			// and Right together give (1, 1), while Up and Down cancel to zero and fall through to
			// the axes.
			if(Input.GetKeyDown(KeyCode.DownArrow)) vector.y -= 1;
			if(Input.GetKeyDown(KeyCode.UpArrow)) vector.y += 1;
			if(Input.GetKeyDown(KeyCode.LeftArrow)) vector.x -= 1;
			if(Input.GetKeyDown(KeyCode.RightArrow)) vector.x += 1;
			if(vector.magnitude > 0) return vector;

			return new Vector2(Input.GetAxis("Axis 1"), Input.GetAxis("Axis 2"));
		}

		public override Vector2 GetSecondaryVector()
		{
			return Vector2.zero;
		}

		public override float GetTriggerAxis()
		{
			return Input.GetAxis ("Axis 3");
		}

		/// <summary>
		/// The z part of the mouse position is dropped by the conversion, and the result is never
		/// null.
		/// </summary>
		public override Vector2? GetCursorPosition()
		{
				return (Vector2?)Input.mousePosition;
		}
	}
}
