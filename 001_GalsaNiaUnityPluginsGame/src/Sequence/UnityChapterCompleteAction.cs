/*
 * Runs the base start logic, tells the application that the chapter is complete, then finishes at
 * once by setting Done in the same call.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityChapterCompleteAction : GalsaNia.Game.Core.Assets.Sequence.Actions.ChapterCompleteAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            base.Start();

            _application.ChapterComplete();
            Done = true;
        }
     
    }
}
