/*
 * Shows a panel with one button that ends the reroll step. Show activates it, a click hides it,
 * and HasInput reports true once _active is false, which is what MgPoker's WaitInput polls for.
 * DicesSelected switches the button label between the keep and reroll texts. After Stop, the
 * methods that touch the widgets return early.
 */
using System;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker {
    internal class PokerRerollView : AbstractPokerView {
        /// <summary>
        /// True from Show until the button is clicked. Pause and Resume leave it unchanged, so a
        /// paused panel comes back.
        /// </summary>
        private bool _active;
        private NinePatch _background;
        private LabelButton _rerollButton;
        private bool _stoped;

        public PokerRerollView(MgPoker owner) : base(owner) {
        }

        public override void Start(GuiSystem guiSystem, GuiElementFactory factory) {
            base.Start(guiSystem, factory);

            _background = _factory.CreatePropertyBound<NinePatch>("Minigames/Poker/RerollBackground", _guiSystem.SafeFrame);

            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _background.Visible = false;
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _rerollButton = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/RerollLbl", _background);
            _rerollButton.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.GameTopNotify);
            _rerollButton.Visible = false;
            _rerollButton.OnClicked += OnButtonClicked;

            _stoped = false;
        }

        public override void Stop() {
            _factory.Destroy(_rerollButton, false);

            _stoped = true;

            base.Stop();
        }

        public override void Pause() {
            if (_stoped) {
                return;
            }

            // Hides the panel only while it is active and keeps _active, so HasInput stays false
            // during the pause and Resume can restore the panel.
            if (_active) {
                _background.Hide();
                _rerollButton.Pickable = false;
                _rerollButton.Clickable = false;

                // With controller input, picking is cleared while the panel is hidden and the
                // button is picked again in Resume.
                if (_guiSystem.IsControllerInput()) {
                    _guiSystem.ClearPicking();
                }
            }
        }

        public override void Resume() {
            if (_stoped) {
                return;
            }

            if (_active) {
                _background.Show();
                _rerollButton.Pickable = true;
                _rerollButton.Clickable = true;
                if (_guiSystem.IsControllerInput()) {
                    _guiSystem.PickDrawable(_rerollButton);
                }
            }
        }

        public override void Show() {
            if (_stoped) {
                return;
            }
            _active = true;
            // Resets the label to the keep text each time the panel opens.
            DicesSelected(false);
            _background.Show();
            _rerollButton.Pickable = true;
            _rerollButton.Clickable = true;
            _rerollButton.Show();
            if (_guiSystem.IsControllerInput()) {
                // With controller input, the button is picked so it can be pressed without a
                // pointer.
                _guiSystem.PickDrawable(_rerollButton);
            }
        }

        private void Hide() {
            if (_stoped) {
                return;
            }

            if (_guiSystem.IsControllerInput()) {
                _guiSystem.ClearPicking();
            }
            _active = false;
            _background.Hide();
            _rerollButton.Pickable = false;
            _rerollButton.Clickable = false;
        }

        /// <summary>
        /// Also true before the first Show, since _active starts false.
        /// </summary>
        public override bool HasInput() {
            return !_active;
        }

        private void OnButtonClicked(System.Object sender, EventArgs e) {
            Hide();
        }

        /// <summary>
        /// Reached from outside the class; it changes only the label text, not whether input is
        /// done.
        /// </summary>
        internal void DicesSelected(bool selected) {
            if (_stoped) {
                return;
            }

            if (selected) {
                _rerollButton.LocaKey = "texts_mg_poker_reroll_reroll";
            } else {
                _rerollButton.LocaKey = "texts_mg_poker_reroll_keep";
            }
        }
    }
}
