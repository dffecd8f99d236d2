/*
 * Plays an event sound for a scene object through the application's sound manager, optionally
 * waiting for it to finish.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnitySoundAction : SoundAction, IUnityAction
    {
        private AbstractGameApplication _application;

        #region IUnityAction members
        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }
        #endregion // IUnityAction members

        protected override void Start() {
            _application.SoundManager.PlayEventSound(SceneObjectId, SoundId, Volume, OnComplete);

            // A non-blocking sound finishes the action right away; a blocking one keeps it running
            // until the sound manager calls OnComplete.
            if (!Blocking) { Done = true; }
        }
        
        /// <summary>
        /// The guard keeps a completion that arrives after the action is already done from setting
        /// Done again.
        /// </summary>
        private void OnComplete(ApplicationActionResult result) {
            if (!Done) { Done = true; }
        }
    }
}
