/*
 * Shows the credits view and finishes once it calls back. Only a Success result also grants the
 * system achievement for completing the credits.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    using GalsaNia.Game.Core.Assets.Sequence.Actions;
    using GalsaNia.UnityPlugins.Game;

    public class UnityShowCreditsAction : ShowCreditsAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        protected override void Start()
        {
            this._application.CreditsView.Show(new ApplicationActionCompleteCallback(this.OnCreditsDone));
        }

        private void OnCreditsDone(ApplicationActionResult result)
        {
            if (result == ApplicationActionResult.Success)
            {
                this._application.Achievements.GrantSystemAchievement("complete_credits");
            }
            // Done is set for any result, so a non-success still ends the action, just without the
            // achievement.
            base.Done = true;
        }
    }
}
