/*
 * Sets the named character's emotion at start. A character that cannot be found is ignored without
 * a message, and Done is not set in this class.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityEmotionAction : GalsaNia.Game.Core.Assets.Sequence.Actions.EmotionAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            SceneObjects.SceneCharacter character =  _application.SceneManager.GetCharacter(Character);
            if (character != null)
                character.SetEmotion(Emotion);

        }
    }
}
