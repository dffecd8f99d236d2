/*
 * Boots the game application on Awake when no instance exists yet. Once initialization completes,
 * it sets the start state if none is set. It then either starts the configured chapter in the
 * current scene or switches the camera to the default shot.
 */
using UnityEngine;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game
{
	[AddComponentMenu ("GalsaNia/Starter")]
	public class Starter : MonoBehaviour
	{
		public string chapter;
        public bool doNotSetDefaultShot = false;

		public ApplicationState startMode = ApplicationState.Ingame;
		public bool loadLogic = true;

		public void Awake()
		{
			// If an instance already exists, nothing is subscribed, so OnInitializationComplete
			// never runs for this Starter.
			if (AbstractGameApplication.Instance == null)
			{
				AbstractGameApplication.AppInitComplete += OnInitializationComplete;
				AbstractGameApplication.Initialize();
			}
		}
		private void OnInitializationComplete()
		{
			AbstractGameApplication application = AbstractGameApplication.Instance;

			if (application.ApplicationState == ApplicationState.Undefined)
			{
				application.SetApplicationState(startMode);
			}

			if (loadLogic)
			{
				string currentLevel = Application.loadedLevelName;
				application.StartChapter("", chapter, null, currentLevel);
			}
			else
			{
                if (!doNotSetDefaultShot)
                {
                    application.CameraManager.IdentifyShots();
                    application.CameraManager.SwitchShot("default",false);
                }
			}
		}
	}
}
