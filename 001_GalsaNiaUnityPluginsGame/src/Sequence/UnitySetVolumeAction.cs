/*
 * Changes the music or effect volume through the application's sound manager, forwarding Volume
 * and Time unchanged.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnitySetVolumeAction : SetVolumeAction, IUnityAction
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
            // Only the Music and Effects targets are handled; any other Target value leaves every
            // volume unchanged.
            if (Target == SetVolumeTarget.Music)
                _application.SoundManager.SetMusicVolume(Volume, Time);
            else if (Target == SetVolumeTarget.Effects)
                _application.SoundManager.SetEffectVolume(Volume, Time);
        }
    }
}
