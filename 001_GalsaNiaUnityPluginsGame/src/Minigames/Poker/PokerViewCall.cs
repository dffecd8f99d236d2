/*
 * Runs the panel where a player picks which roll result to call. Start builds a fading background
 * with one label button per result from Pair to FiveOfAKind. SetMinCall should come before Show,
 * because Show enables only buttons whose result is above that minimum. Clicking a button hides
 * the panel and stores its result, and the caller polls HasInput before reading Result. Pause and
 * Resume hide and restore the panel only while a choice is pending, and once Stop has run, most
 * calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    class PokerViewCall : AbstractPokerView
    {
        /// <summary>
        /// Null from Show until a button is clicked, so HasInput reports whether a choice has been
        /// made since the last Show.
        /// </summary>
        private PokerRollResult? _result = null;
        /// <summary>
        /// Compared with "&gt;" against each button's result, so the result equal to the minimum is
        /// itself not selectable; the comparison uses the enum's underlying values.
        /// </summary>
        private PokerRollResult _min;
        /// <summary>
        /// Maps each button to the result it calls; Show and Resume give controller focus to the
        /// final key in this map's enumeration.
        /// </summary>
        private Dictionary<LabelButton, PokerRollResult> _buttons = new Dictionary<LabelButton, PokerRollResult>();
        private NinePatch _background;
        /// <summary>
        /// True from Show until a click; Pause and Resume do nothing while it is false.
        /// </summary>
        private bool _active = false;
        /// <summary>
        /// Set by Stop; after that the guarded methods return early, because the buttons have been
        /// destroyed.
        /// </summary>
        private bool _stoped;

        public PokerRollResult Result
        {
            // Reading this while _result is null throws InvalidOperationException, so check
            // HasInput first.
            get { return _result.Value;}
        }

        public PokerViewCall(MgPoker owner)
            : base(owner)
        {
            
        }

        public override void Start(GuiSystem guiSystem, GuiElementFactory factory)
        {
            base.Start(guiSystem, factory);
            
            // The buttons are parented to this background, so showing and hiding it fades the
            // whole panel.
            _background = _factory.CreatePropertyBound<NinePatch>("Minigames/Poker/CallBackground", _guiSystem.SafeFrame);
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _background.Visible = false;

            CreateButton(PokerRollResult.Pair);
            CreateButton(PokerRollResult.TwoPair);
            CreateButton(PokerRollResult.ThreeOfAKind);
            CreateButton(PokerRollResult.Street);
            CreateButton(PokerRollResult.FullHouse);
            CreateButton(PokerRollResult.FourOfAKind);
            CreateButton(PokerRollResult.FiveOfAKind);
            _stoped = false;
        }

        private void CreateButton(PokerRollResult roll)
        {
            // The settings key comes from the enum name, e.g. Pair gives
            // "Minigames/Poker/CallPairLbl".
            LabelButton button = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/Call" + roll + "Lbl", _background);
            button.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Windows);
            button.Visible = false;
            button.OnClicked += OnCallButtonClicked;
            _buttons.Add(button, roll);
        }

        public override void Stop()
        {
            // Iterates a copy of the keys, then clears the map so no destroyed button stays
            // referenced.
            foreach(LabelButton button in _buttons.Keys.ToArray())
            {
                _factory.Destroy(button);
            }
            _buttons.Clear();
            _stoped = true;
            base.Stop();
        }

        public override void Pause()
        {
            if(_stoped)
            {
                return;
            }
            // Pause blocks input but leaves _active set, so Resume knows to bring the panel back.
            if (_active)
            {
                _background.Hide();
                foreach (LabelButton lbl in _buttons.Keys)
                {
                    lbl.Clickable = false;
                    lbl.Pickable = false;
                }
                if (_guiSystem.IsControllerInput())
                {
                    _guiSystem.ClearPicking();
                }  
            }
        }

        public override void Resume()
        {
            if (_stoped)
            {
                return;
            }
            if (_active)
            {
                _background.Show();
                foreach (KeyValuePair<LabelButton, PokerRollResult> pair in _buttons)
                {
                    // Applies the same above-minimum rule as Show, so disabled calls stay blocked
                    // after a resume.
                    if (pair.Value > _min)
                    {
                        pair.Key.Clickable = true;
                        pair.Key.Pickable = true;
                    }
                }
                if (_guiSystem.IsControllerInput())
                {
                    _guiSystem.PickDrawable(_buttons.Keys.Last());
                }
            }
        }

        internal void SetMinCall(PokerRollResult min)
        {

            if (_stoped)
            {
                return;
            }
            _min = min;
        }

        public override void Show()
        {
            if (_stoped)
            {
                return;
            }
            // Clears the previous answer so HasInput is false until a new click.
            _result = null;
            _active = true;
            _background.Show();
            foreach (KeyValuePair<LabelButton, PokerRollResult> pair in _buttons)
            {
                if (pair.Value > _min)
                {
                    pair.Key.Enable();
                    pair.Key.Clickable = true;
                    pair.Key.Pickable = true;
                }
                else
                {
                    pair.Key.Disable();
                    pair.Key.Clickable = false;
                    pair.Key.Pickable = false;
                }
                // Every button is shown, and the disabled ones stay visible but cannot be clicked
                // or picked.
                pair.Key.Show();
            }
            if (_guiSystem.IsControllerInput())
            {
                _guiSystem.PickDrawable(_buttons.Keys.Last());
            }
        }
        /// <summary>
        /// Reached only from a button click; the input is locked before the result is stored.
        /// </summary>
        private void Hide(PokerRollResult result)
        {
            if (_stoped)
            {
                return;
            }
            _active = false;
            if (_guiSystem.IsControllerInput())
            {
                _guiSystem.ClearPicking();
            }
            foreach (LabelButton lbl in _buttons.Keys)
            {
                lbl.Clickable = false;
                lbl.Pickable = false;
            }

            _background.Hide();
            // Setting the result last is what makes HasInput true.
            _result = result;
        }

        public override bool HasInput()
        {
            return _result != null;
        }

        private void OnCallButtonClicked(object sender, EventArgs e)
        {
            if (sender is LabelButton)
            {
                Hide(_buttons[(LabelButton)sender]);
            }
        }

    }
}
