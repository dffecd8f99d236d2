/*
 * Start screen variant that does not wait for input. While the screen is shown and no notification
 * is open, each update closes it at once, which plays the intro and switches to MainMenu. Neither
 * the base input handling nor the base OnUpdate is called.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using GalsaNia.UnityPlugins.Game.View;

namespace GalsaNia.UnityPlugins.Game.View.WiiU
{
    public class WiiUStartScreenView : StartScreenView
    {
        WiiUGameApplication _application;
        public WiiUStartScreenView(WiiUGameApplication application) : base(application)
		{
            _application = application;
		}

		public override void OnUpdate()
		{
			if (_active && !Application.NotificationView.IsActive())
			{
				Close();
			}
		}
    }
}
