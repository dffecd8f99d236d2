/*
 * Sets the pitch of a scene character's speech audio source to the target value when the action
 * starts. If the character is not found, nothing changes; SetApplication must run first.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
	using GalsaNia.Game.Core.Assets.Sequence.Actions;
	using GalsaNia.UnityPlugins.Game.SceneObjects;

	public class UnityPitchSpeechAction : PitchSpeechAction, IUnityAction
	{
		private GalsaNia.UnityPlugins.Game.AbstractGameApplication _application;

		protected override void Start()
		{
			base.Start();
			SceneCharacter character = this._application.SceneManager.GetCharacter(SceneObjectId);
			if (character != null)
			{
				character.GetSpeechSource().pitch = TargetValue;
			}
		}

		public void SetApplication(GalsaNia.UnityPlugins.Game.AbstractGameApplication application)
		{
			this._application = application;
		}
	}
}
