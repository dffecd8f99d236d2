/*
 * Shows a text asset on screen at X and Y on TargetScreen, keyed by the referenced asset's id.
 * SetApplication keeps only the on-screen text view, not the application. Complete removes the
 * text unless it is Persistent, while Abort always removes it.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.View.InGame;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    class UnityOnScreenTextAction : GalsaNia.Game.Core.Assets.Sequence.Actions.OnScreenTextAction, IUnityAction
    {
        private OnScreenTextView _view;

        public void SetApplication(AbstractGameApplication application)
        {
            _view = application.InGameViewManager.OnScreenTextView;
        }

        protected override void Start()
        {
            base.Start();

            // Adding and removing use the same id, so Remove finds the entry that Add created.
            TextAsset textAsset = Text.ReferencedAsset as TextAsset;

            _view.Add(textAsset.Id, textAsset, X, Y, TargetScreen);
        }

        protected override void Complete()
        {
            if (!Persistent)
            {
                _view.Remove(Text.ReferencedAsset.Id);
            }
            base.Complete();
        }

        /// <summary>
        /// Removes the text even when Persistent is set, unlike Complete.
        /// </summary>
        public override void Abort()
        {
            base.Abort();
            _view.Remove(Text.ReferencedAsset.Id);
        }
    }
}
