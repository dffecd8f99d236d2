/*
 * Plays a video through the application's video player. The action keeps running until the
 * player's completion callback marks it done.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityVideoAction : VideoAction, IUnityAction
    {
        private AbstractGameApplication _application;

        #region IUnityAction members
        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }
        #endregion // IUnityAction members

        protected override void Start()
        {
            _application.VideoPlayer.AutoPlay(VideoId, delegate(ApplicationActionResult result) {
                Done = true;
            });
        }

        /// <summary>
        /// After the base abort logic runs, the video player is unloaded.
        /// </summary>
        public override void Abort()
        {
            base.Abort();
            _application.VideoPlayer.Unload();
        }
    }
}
