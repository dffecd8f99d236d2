/*
 * Hosts a GUI Screen bound to this object's camera. The Screen is created when the GuiSystem is
 * injected and is rendered every frame from then on.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using Screen = GalsaNia.UnityPlugins.Game.GUI.Screen;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Gui
{
	[RequireComponent(typeof(Camera))]
	public class GuiScreen : MonoBehaviour, IApplicationComponentBehaviour<GuiSystem>
	{
		public string Identifier = "default";
		public Rect TargetRect = new Rect();

		private Screen _screen = null;

		private GuiSystem _guiSystem;

		public Screen Screen { get { return _screen; } }

		public void Start()
		{
		}

		public void Update()
		{
			if (_screen == null)
				return;

			_screen.Render();
		}

		public void AddChild(AbstractGuiElement child)
		{
			// Valid only after SetComponent, because _screen is null until then.
			_screen.AddChild(child);
		}

		public void SetComponent(GuiSystem component)
		{
			_guiSystem = component;

			_screen = new Screen(_guiSystem, this.camera);
			// Width and height are truncated to int, so 799.6 becomes 799.
			_screen.SetScreenDimensions((int)TargetRect.width, (int)TargetRect.height);
			_screen.SetTargetRect(TargetRect);
		}
	}
}
