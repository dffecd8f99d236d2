/*
 * Maps touch input to game actions, with only MainAction mapped, to one or more touches. MapAction
 * turns the touch count into activated, active and deactivated bits across frames, and in the
 * editor mouse buttons stand in for touches. The cursor is the first touch, else the mouse in the
 * editor, else null.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
	public class TouchInputProvider : AbstractInputProvider
	{
		/// <summary>
		/// Shared by every MapAction call, so it tracks only one mapping's press state.
		/// </summary>
		private bool firstTouchDown;

		public override void Update()
		{
			base.Update();
			this.MapAction(InputAction.MainAction, 1);
		}

		public override float GetTriggerAxis()
		{
			return 0f;
		}

		public override Vector2 GetMainVector()
		{
			return Vector2.zero;
		}

		public override Vector2 GetSecondaryVector()
		{
			return Vector2.zero;
		}

		public override Vector2? GetCursorPosition()
		{
			if (Input.touchCount > 0)
			{
				return Input.touches[0].position;
			}
			if(Application.isEditor)
			{
				return Input.mousePosition;
			}
			return null;
		}

		/// <summary>
		/// The first frame with enough touches sets the activated bit, later frames set the active
		/// bit, and the first frame below the count sets the deactivated bit.
		/// </summary>
		protected override void MapAction(InputAction action, int numTouches)
		{
			int count = !Application.isEditor ? Input.touchCount : EditorTouchCount();
			if (count >= numTouches)
			{
				if(!firstTouchDown)
				{
					activatedActions |= (int)action;
					firstTouchDown = true;
				}
				else
				{
					activeActions |= (int)action;
				}
			}
			else
			{
				if(firstTouchDown)
				{
					deactivatedActions |= (int)action;
					firstTouchDown = false;
				}
			}
		}

		/// <summary>
		/// Counts pressed left and right mouse buttons, giving 0 to 2.
		/// </summary>
		public static int EditorTouchCount()
		{
			int val = 0;
			if (Input.GetMouseButton(0))
				val++;
			if (Input.GetMouseButton(1))
				val++;
			return val;
		}
	}
}
