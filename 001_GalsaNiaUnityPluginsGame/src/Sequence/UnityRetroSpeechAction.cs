/*
 * Shows a spoken text asset in the retro text view, appending to existing text when Append is set.
 * The action finishes when the view calls back with any result; SetApplication must be called
 * before Start.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    using GalsaNia.Game.Core.Assets;
    using GalsaNia.Game.Core.Assets.Sequence.Actions;
    using GalsaNia.UnityPlugins.Game;

    public class UnityRetroSpeechAction : RetroSpeechAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        protected override void Start()
        {
            base.Start();
            this._application.InGameViewManager.RetroTextView.ShowText(base.Text.ReferencedAsset as SpokenTextAsset, base.Append, delegate (ApplicationActionResult result) {
                base.Done = true;
            });
        }
    }
}
