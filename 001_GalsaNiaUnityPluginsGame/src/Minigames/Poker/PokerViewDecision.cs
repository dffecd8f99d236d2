/*
 * Runs a yes/no panel for the poker minigame. Start builds a fading background holding Yes and No
 * label buttons. Show clears the old answer and opens the panel, with controller focus on No. A
 * click hides the panel and stores the answer for HasInput and Result. AllowYes enables or greys
 * out the Yes button, and Pause and Resume hide and restore the open panel, touching Yes only when
 * it is allowed. After Stop, the guarded methods return immediately.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    class PokerViewDecision : AbstractPokerView
    {
        /// <summary>
        /// The answer a click produces: Yes from the Yes button, No from the No button.
        /// </summary>
        public enum DecisionResult
        {
            Yes,
            No
        }
        public DecisionResult Result
        {
            get
            {
                // Throws InvalidOperationException while _result is null, so check HasInput before
                // reading.
                return _result.Value;
            }
        }

        /// <summary>
        /// Null from Show until one of the buttons is clicked.
        /// </summary>
        private DecisionResult? _result = null;
        private bool _active = false;
        /// <summary>
        /// Set only by AllowYes; Pause and Resume change the Yes button only when this is true, so
        /// a disallowed Yes stays blocked across a pause.
        /// </summary>
        private bool _yesAllowed = false;
        private NinePatch _background;
        private LabelButton _yesButton;
        private LabelButton _noButton;
        /// <summary>
        /// Set by Stop after the elements are destroyed; the guarded methods check it so they never
        /// touch those elements.
        /// </summary>
        private bool _stoped;

        public PokerViewDecision(MgPoker owner)
            : base(owner)
        {
        }

        public override void Start(GuiSystem guiSystem, GuiElementFactory factory)
        {
            base.Start(guiSystem, factory);
            // The background sits on the in-game layer and the buttons on the Windows layer, so
            // the buttons draw in front of it.
            _background = factory.CreatePropertyBound<NinePatch>("Minigames/Poker/DecisionBg", _guiSystem.SafeFrame);
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _background.Visible = false;
            _yesButton = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/YesLbl", _background);
            _yesButton.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Windows);
            _yesButton.Visible = false;
            _yesButton.OnClicked += OnYesButtonClicked;
            _noButton = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/NoLbl", _background);
            _noButton.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Windows);
            _noButton.Visible = false;
            _noButton.OnClicked += OnNoButtonClicked;
            _stoped = false;
        }

        /// <summary>
        /// Destroys the background and both buttons before marking the view stopped and handing off
        /// to the base class.
        /// </summary>
        public override void Stop()
        {
            _factory.Destroy(_background);
            _factory.Destroy(_yesButton);
            _factory.Destroy(_noButton);
            _stoped = true;
            base.Stop();
        }

        public override void Pause()
        {
            if(_stoped)
            {
                return;
            }
            if (_active)
            {
                _background.Hide();
                _noButton.Pickable = false;
                _noButton.Clickable = false;
                if(_yesAllowed)
                {
                    _yesButton.Pickable = false;
                    _yesButton.Clickable = false;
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
                _noButton.Pickable = true;
                _noButton.Clickable = true;
                if (_yesAllowed)
                {
                    _yesButton.Pickable = true;
                    _yesButton.Clickable = true;
                }
                if (_guiSystem.IsControllerInput())
                {
                    // With controller input, focus returns to No, as it does in Show.
                    _guiSystem.PickDrawable(_noButton);
                }
            }
        }

        public void AllowYes(bool value)
        {
            if (_stoped)
            {
                return;
            }
            _yesAllowed = value;
            // false greys out Yes and blocks picking and clicking; true re-enables all three.
            if (!value)
            {
                _yesButton.Disable();
                _yesButton.Pickable = false;
                _yesButton.Clickable = false;
            }
            else
            {
                _yesButton.Enable();
                _yesButton.Pickable = true;
                _yesButton.Clickable = true;
            }
        }

        public override void Show()
        {
            if (_stoped)
            {
                return;
            }
            _active = true;
            // Clears the earlier answer so HasInput stays false until the next click.
            _result = null;
            _background.Show();
            _yesButton.Show();
            _noButton.Show();
            _yesButton.Pickable = true;
            _yesButton.Clickable = true;
            _noButton.Pickable = true;
            _noButton.Clickable = true;
            if (_guiSystem.IsControllerInput())
            {
                // Under controller input, No receives the initial focus.
                _guiSystem.PickDrawable(_noButton); 
            }
        }
        /// <summary>
        /// Reached only from the button handlers; both buttons are locked before the answer is
        /// stored.
        /// </summary>
        private void Hide(DecisionResult result)
        {
            if (_stoped)
            {
                return;
            }
            if (_guiSystem.IsControllerInput())
            {
                _guiSystem.ClearPicking(); 
            }
            
            _background.Hide();
            _yesButton.Pickable = false;
            _yesButton.Clickable = false;
            _noButton.Pickable = false;
            _noButton.Clickable = false;

            // Storing the answer here makes HasInput true, and _active is cleared so Pause and
            // Resume leave the hidden panel alone.
            _result = result;
            _active = false;
        }

        public override bool HasInput()
        {
            return _result != null;
        }

        private void OnYesButtonClicked(object sender, EventArgs e)
        {
            Hide(DecisionResult.Yes);
        }

        private void OnNoButtonClicked(object sender, EventArgs e)
        {
            Hide(DecisionResult.No);
        }
    }
}
