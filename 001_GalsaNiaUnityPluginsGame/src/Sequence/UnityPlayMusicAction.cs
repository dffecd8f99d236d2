/*
 * When the action starts, it forwards the music id, priority, volume, fade and loop settings to
 * the application's sound manager and then runs the base Start. SetApplication must come first.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityPlayMusicAction : PlayMusicAction, IUnityAction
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
            _application.SoundManager.PlayMusic(MusicId, Priority, Volume, Fade, Loop);
            base.Start();
        }
    }
}
