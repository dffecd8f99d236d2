/*
 * Plays a line of spoken text as a sequence action, optionally showing it on screen and always
 * playing it through the sound manager. The action is marked done only when playback calls back.
 * The text asset is cast from Text.ReferencedAsset in each method. Skip only cancels the sound,
 * Abort clears both the view and the sound, and Complete clears the on-screen text.
 */
using System;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnitySpeachAction : SpeachAction, IUnityAction
    {
        private AbstractGameApplication application;

        public void SetApplication(AbstractGameApplication application)
        {
            this.application = application;
        }

        protected override void Start()
        {
            bool mute = false;
            if (application.SceneManager.CurrentSceneSettings != null && application.SceneManager.CurrentSceneSettings.MuteSpeech)
            {
                mute = true;
            }

            SpokenTextAsset spokenText = Text.ReferencedAsset as SpokenTextAsset;
            // Text is shown when speech is muted, when Show forces it, or when Show is Default and
            // the text-language setting isn't the off value. For example, with Show at Default,
            // TextLang off and no mute, nothing is shown but the sound still plays.
            if (mute || Show == ShowMode.Show || (Show == ShowMode.Default && !application.Config.Data.TextLang.Equals(Config.OFF_VALUE)))
            {
                if (ManualPalcement)
                {
                    application.InGameViewManager.SpokenTextView.ShowSpokenText(spokenText, X, Y);
                }
                else if (!OwnerSequence.IsBackgroundSequence)
                {
                    // Without manual placement, text from background sequences is never displayed.
                    application.InGameViewManager.SpokenTextView.ShowSpokenText(spokenText);
                }
            }

            application.SoundManager.PlaySpokenText(spokenText, Delay, OwnerSequence.IsBackgroundSequence, OnSoundActionComplete);
        }
        private void OnSoundActionComplete(ApplicationActionResult result)
        {
            Done = true;
        }

        /// <summary>
        /// Left empty on purpose, since completion comes only from the sound callback and not from
        /// elapsed time.
        /// </summary>
        public override void Update(int milliseconds)
        {

        }

        public override void Skip()
        {
            if (!skipable)
                return;

            SpokenTextAsset spokenText = Text.ReferencedAsset as SpokenTextAsset;
            application.SoundManager.CancelSpokenText(spokenText);
        }

        public override void Abort()
        {
            base.Abort();

            SpokenTextAsset spokenText = Text.ReferencedAsset as SpokenTextAsset;

            application.InGameViewManager.SpokenTextView.ClearSpokenText(spokenText);
            application.SoundManager.CancelSpokenText(spokenText);
        }

        protected override void Complete()
        {
            SpokenTextAsset spokenText = Text.ReferencedAsset as SpokenTextAsset;

            application.InGameViewManager.SpokenTextView.ClearSpokenText(spokenText);
        }
    }
}
