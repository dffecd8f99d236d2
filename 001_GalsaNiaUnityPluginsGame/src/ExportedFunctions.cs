/*
 * Carries out the game's scriptable functions against the running application. Scene, shot and
 * spawn requests become scene changes built by SceneChangeFactory and passed to the scene manager.
 * Game over unloads the game and returns to the main menu. Avatar queries return the avatar's
 * transform as space-separated numbers, or defer to the base class when no avatar character
 * exists.
 */
using GalsaNia.Game.Core.Scripting;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game
{
	public class ExportedFunctions : AbstractExportedFunctions
	{
		private AbstractGameApplication _application;

		public ExportedFunctions(AbstractGameApplication application)
		{
			_application = application;
		}

		public override void GoToScene(string assetId)
		{
			_application.SceneManager.ChangeScene(
				SceneChangeFactory.BuildDefaultSceneChange(assetId, "default"));
		}

		/// <summary>
		/// Behaves exactly like GoToScene, which loads the shot named "default".
		/// </summary>
		public override void SwitchToScene(string assetId)
		{
			GoToScene(assetId);
		}

		public override void GoToShot(string assetId, string shotName)
		{
			_application.SceneManager.ChangeScene(
				SceneChangeFactory.BuildDefaultSceneChange(assetId, shotName));
		}

		public override void SpawnInScene(string assetId, string shotName, string position, string rotation)
		{
			_application.SceneManager.ChangeScene(
				SceneChangeFactory.BuildSpawnSceneChange(assetId, shotName, position, rotation));
		}

		/// <summary>
		/// sceneId is ignored; only the shot name reaches the camera manager.
		/// </summary>
		public override void SetCurrentShot(string sceneId, string shotname)
		{
			_application.CameraManager.SwitchShot(shotname, false, null, true);
		}

		public override void GameOver()
		{
			_application.UnloadGame(true);
			_application.SetApplicationState(ApplicationState.MainMenu);
		}

		public override bool HasGlobalFlag(string flag)
		{
			// The deluxe edition reports this one flag as set whatever the stored flags say.
			if (flag == "outfit_critter_fur_color" && _application.IsDeluxeEdition())
			{
				return true;
			}
			return base.HasGlobalFlag(flag);
		}

		public override string GetAvatarPosition()
		{
			var avatar = _application.SceneManager.GetAvatarCharacter();
			if (avatar != null)
			{
				var position = avatar.GameObject.transform.position;
				// For example, a position of (1.5, 0, -2) is returned as "1.5 0 -2".
				return string.Format("{0} {1} {2}", position.x, position.y, position.z);
			}
			return base.GetAvatarPosition();
		}

		public override string GetAvatarRotation()
		{
			var avatar = _application.SceneManager.GetAvatarCharacter();
			if (avatar != null)
			{
				var position = avatar.GameObject.transform.rotation;
				// Gives the quaternion components in x, y, z, w order.
				return string.Format("{0} {1} {2} {3}", position.x, position.y, position.z, position.w);
			}
			return base.GetAvatarRotation();
		}

		public override void SetCurrentSceneOfCharacter(string assetId, string sceneparam)
		{
			base.SetCurrentSceneOfCharacter(assetId, sceneparam);
			
			// This is a fix for why a character gets put in a place on load instead of the default setting.
			var st = _application.GameContext.GameState.GetPersistenceState(assetId);
			st.ClearData("placement");
		}
	}
}
