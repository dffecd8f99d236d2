/*
 * Shows one button per visible party member in a row on the safe frame and turns clicks, or
 * controller trigger-axis input, into a "character.Activate" message to that character's logic. On
 * each game context change the view unsubscribes from the old party, context and control, then
 * subscribes to the new ones. Party events keep the button map in step: PartyChanged rebuilds it,
 * CharacterAdded appends a button, and CharacterRemoved fades a button out, destroys it and slides
 * the rest into place. ShowIfRequired and HideIfNotRequired show the row only while more than one
 * button exists.
 */
namespace GalsaNia.UnityPlugins.Game.View.InGame
{
	using System.Linq;
	using System.Collections.Generic;
	using GalsaNia.Game.Core.Game;
	using GalsaNia.Game.Core.Assets;
	using GalsaNia.Game.Core.Assets.Pools;
	using GalsaNia.UnityPlugins.Game.ApplicationComponents;
	using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
	using GalsaNia.UnityPlugins.Game.GUI;
	using GalsaNia.UnityPlugins.Game.GUI.Effects;
	using GalsaNia.UnityPlugins.Game.Util;

	public class PartyView : AbstractScreenView
	{
		/// <summary>
		/// Resting scale of a member button; the "picked" effect eases it up to 1.0 and "unpicked"
		/// eases it back.
		/// </summary>
		private const float MEMBER_SCALE = 0.8f;
		/// <summary>
		/// Slot spacing: a button at index i sits at X = 138 * i + 69, giving 69, 207 and 345 for
		/// three members.
		/// </summary>
		private const int MEMBER_WIDTH = 138;
		private const int MEMBER_HEIGHT = 147;
		private const int MARGIN = 0;

		private Party _party;
		/// <summary>
		/// Starts true, and Show and Hide act only when this flag changes, so repeated calls don't
		/// replay show or hide effects.
		/// </summary>
		private bool _vislible = true;
		/// <summary>
		/// Keyed by button so the click handler can look up the character directly; a removed
		/// character leaves this map before its button finishes fading.
		/// </summary>
		private Dictionary<Button, Character> _members = new Dictionary<Button, Character>();

		/// <summary>
		/// Cached from the control's InteractableChanged event and checked before any activation.
		/// </summary>
		private bool _interactable = true;

		public PartyView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
			: base(guiElementFactory, guiSystem)
		{
		}

        public override void Init()
        {
            UpdateInput();
        }

        /// <summary>
        /// Called from Init and again whenever the Input config value changes; the handler is
        /// attached only for controller input and detached otherwise.
        /// </summary>
        private void UpdateInput()
        {
            if (GuiSystem.IsControllerInput())
            {
                this.GuiElementFactory.Application.InputManager.OnTriggerAxisChanged += OnTriggerAxisChangedHandler;
            }
            else
            {
                this.GuiElementFactory.Application.InputManager.OnTriggerAxisChanged -= OnTriggerAxisChangedHandler;
            }
        }

        /// <summary>
        /// A positive axis value moves to the next member, zero or negative to the previous one;
        /// the empty-party check also prevents a modulo by zero in SelectNextCharacter.
        /// </summary>
        private void OnTriggerAxisChangedHandler(float y)
        {
            if (_party == null)
            {
                return;
            }

            if (_party.CurrentCharsCount == 0)
            {
                return;
            }

            if (y > 0)
            {
                SelectNextCharacter();
            }
            else
            {
                SelectPrevCharacter();
            }
        }

        private void SelectPrevCharacter()
        {
            int index = GetActiveCharacterIndex();
            // Wraps from the first member to the last: with 3 members, index 0 becomes 3 and then
            // 2. With no active member the index is -1, becomes -2 and is rejected by
            // SelectCharacter.
            if (index == 0)
            {
                index = _party.CurrentCharsCount;
            }

            --index;

            SelectCharacter(index);
        }

        private void SelectNextCharacter()
        {
            int index = GetActiveCharacterIndex();
            ++index;
            // With 3 members and index 2 active, 3 % 3 gives 0; with no active member, -1 becomes
            // 0, so the first member is chosen.
            index %= _party.CurrentCharsCount;

            SelectCharacter(index);
        }

        private int GetActiveCharacterIndex()
        {
            // Returns -1 when no current character is active.
            return System.Array.IndexOf(_party.CurrentChars.ToArray(), GetActiveCharacter());
        }

        private Character GetActiveCharacter()
        {
            foreach (var member in _party.CurrentChars)
            {
                if (_party.IsActiveCharacter(member))
                {
                    return member;
                }
            }

            return null;
        }

        private void SelectCharacter(int index)
        {
            // Indices come from CurrentChars and not from the buttons, so the range check drops
            // anything out of bounds.
            if (_interactable && MayTriggerAction() && index >= 0 && index < _party.CurrentCharsCount)
            {
                ActivateCharacter(_party.CurrentChars.ToArray()[index]);
            }
        }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        public override void Show()
        {
            if (!_vislible)
            {
                _vislible = true;
                // Selection is refreshed before the buttons reappear because it is skipped while
                // the view is hidden.
                UpdateActiveState();
                foreach (var member in _members)
                {
                    member.Key.Show(false);
                    // The active member is drawn at full saturation, the others at half.
                    member.Key.Saturation = _party.IsActiveCharacter(member.Value) ? 1.0f : 0.5f;
                }
            }
        }

        /// <summary>
        /// Hides this instance.
        /// </summary>
        public override void Hide()
        {
            if (_vislible)
            {
                _vislible = false;
                foreach (var member in _members.Keys)
                {
                    member.Hide(false);
                }
            }
        }

        /// <summary>
        /// Called when the game context changed.
        /// </summary>
        /// <param name="oldContext">The current context.</param>
        /// <param name="newContext">The new context.</param>
        /// <param name="oldControl">The current game control.</param>
        /// <param name="newControl">The game control.</param>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // The old party is the one stored from the previous new context; all handlers come off
            // before _party is cleared.
            if (oldContext != null)
            {
                (oldContext as UnityGameContext).CurrentCharacterChanged -= this.OnCurrentCharacterChangedHandler;
                oldControl.InteractableChanged -= this.OnInteractableChanged;
                _party.PartyChanged -= this.OnPartyChangedHandler;
                _party.CharacterAdded -= this.OnCharacterAddedHandler;
                _party.CharacterRemoved -= this.OnCharacterRemovedHandler;
                _party = null;
                Hide();
            }

            if (newContext != null)
            {
                _party = newContext.Party;
                _party.CharacterAdded += this.OnCharacterAddedHandler;
                _party.CharacterRemoved += this.OnCharacterRemovedHandler;
                _party.PartyChanged += this.OnPartyChangedHandler;
                (newContext as UnityGameContext).CurrentCharacterChanged += this.OnCurrentCharacterChangedHandler;
                newControl.InteractableChanged += this.OnInteractableChanged;

                // No buttons are created here; this uses whatever buttons the party events have
                // already built.
                this.ShowIfRequired();
            }
        }

        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);

            // Input handling is re-registered only when the Input setting actually differs.
            if (oldConfig.Input != newConfig.Input)
            {
                this.UpdateInput();
            }
        }

        /// <summary>
        /// Called when [current character changed handler].
        /// </summary>
        /// <param name="newCharacterId">The new character id.</param>
        /// <param name="oldCharacterId">The old character id.</param>
        /// <param name="targetSceneId">The target scene id.</param>
        private void OnCurrentCharacterChangedHandler(string newCharacterId, string oldCharacterId, string targetSceneId)
        {
            if (_vislible)
            {
                this.UpdateActiveState();
            }

            // Runs even while hidden, so a change that leaves one or no button keeps the row
            // hidden.
            this.HideIfNotRequired();
        }

        /// <summary>
        /// Updates the state of the active.
        /// </summary>
        private void UpdateActiveState()
        {
            foreach (KeyValuePair<Button, Character> item in _members)
            {
                Button button = item.Key;
                if (_party.IsActiveCharacter(item.Value))
                {
                    // The active member's button is selected and can't be picked, so it can't be
                    // clicked again.
                    button.Pickable = false;
                    button.Select();
                }
                else
                {
                    // Other buttons are pickable only for non-controller input, where the trigger
                    // axis drives selection instead.
                    button.Pickable = !GuiSystem.IsControllerInput();
                    button.Unselect();
                }
            }
        }

        /// <summary>
        /// Called when the party changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnPartyChangedHandler(object sender, System.EventArgs e)
        {
            // An empty party leaves the existing buttons in place; otherwise every button is
            // destroyed and recreated in CurrentChars order.
            if (_party != null && _party.CurrentCharsCount > 0)
            {
                foreach (var button in _members.Keys)
                {
                    // Hide runs only on buttons that are currently shown, before destruction.
                    if (_vislible)
                    {
                        button.Hide(false);
                    }
                    GuiElementFactory.Destroy(button, false);
                }

                _members.Clear();
                
                foreach (var character in _party.CurrentChars)
                {
                    this.CreateMember(character);
                }
            }

            this.HideIfNotRequired();
        }

        /// <summary>
        /// Called when the a character has been added handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnCharacterAddedHandler(object sender, AssetEventArgs e)
        {
            // Assets that are not characters are ignored.
            if (e.Asset is Character)
            {
                Character character = e.Asset as Character;
                this.CreateMember(character);
                this.ShowIfRequired();
            }
        }

        /// <summary>
        /// Creates the member.
        /// </summary>
        /// <param name="character">The character.</param>
        private void CreateMember(Character character)
        {
            // Hidden characters get no button, so the button count can be lower than
            // CurrentCharsCount.
            if (!_party.IsHiddenCharacter(character))
            {
                Button button = this.GuiElementFactory.Create<Button>(Name + "/Button", this.GuiSystem.SafeFrame);
                button.ToolTipLocaKey = "party_" + character.Id;
                button.VOrigin = Container.VerticalAlignment.Center;
                button.HOrigin = Container.HorizontalAlignment.Center;
                button.Y = 73;
                button.BaseWidth = MEMBER_WIDTH;
                button.BaseHeight = MEMBER_HEIGHT;
                button.Scale = MEMBER_SCALE;
                // Uses the count before this button is added: the third button (count 2) lands at
                // 138 * 2 + 69 = 345.
                button.X = MEMBER_WIDTH * _members.Count + MEMBER_WIDTH / 2;
                button.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
                button.OnClicked += OnButtonClickedHandler;
                button.OnPicked += OnButtonPickedHandler;
                button.OnEffectDone += OnButtonEffectDoneHandler;
                button.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
                button.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
                button.AddEffect("picked", new EaseEffect("Scale", MEMBER_SCALE, 1.0f, 0.1f));
                button.AddEffect("unpicked", new EaseEffect("Scale", 1.0f, MEMBER_SCALE, 0.1f));
                button.Pickable = false;
                // The atlas texture and its data are loaded again for every button created.
                button.ImageAtlas = new UnityPlugins.Game.Image.ImageAtlas(LoadResource<UnityEngine.Texture2D>("Party/characters"), LoadResource<UnityEngine.TextAsset>("Party/characters.txa").bytes);
                // Drops everything up to and including the first underscore, so "npc_guard" gives
                // "guard". With no underscore, IndexOf returns -1, +1 gives 0, and the whole id is
                // kept.
                string shortId = character.Id.Substring(character.Id.IndexOf("_") + 1);
                // Atlas frame names for the button's three states; the first two use the "_n"
                // frame and the third uses "_a".
                button.StateNames = new string[] { shortId + "_n", shortId + "_n", shortId + "_a" };

                if (_vislible)
                {
                    button.Show(false);
                }
                else
                {
                    // While hidden the button is only made invisible without its show effect, and
                    // a later Show fades it in.
                    button.Visible = false;
                }

                _members.Add(button, character);
            }
        }

        /// <summary>
        /// Showes if required.
        /// </summary>
        public void ShowIfRequired()
        {
            if (_members.Count > 1)
            {
                Show();
            }
        }

        /// <summary>
        /// Hides if not required.
        /// </summary>
        public void HideIfNotRequired()
        {
            if (_members.Count <= 1)
            {
                Hide();
            }
        }

        /// <summary>
        /// Called when the a character has been removed handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnCharacterRemovedHandler(object sender, AssetEventArgs e)
        {
            // The click handler is detached so a fading button can't activate its character, and
            // the map entry is removed right away so the visibility check sees the new count.
            Button button = FindMemberButton(e.Asset as Character);
            if (button != null)
            {
                button.OnClicked -= OnButtonClickedHandler;
                // Destruction waits until this effect finishes and is handled in
                // OnButtonEffectDoneHandler.
                button.AddEffect("remove", EffectFactory.AlphaFadeOut(0.5f));
                button.StartEffect("remove");
                _members.Remove(button);
                HideIfNotRequired();
            }
        }

        /// <summary>
        /// Finds the member button.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns></returns>
        private Button FindMemberButton(Character character)
        {
            foreach (var kvp in _members)
            {
                if (kvp.Value == character)
                {
                    return kvp.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Called when [button done handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ItemEventArgs"/> instance containing the event data.</param>
        private void OnButtonEffectDoneHandler(object sender, GalsaNia.Game.Core.Util.EventArguments.ItemEventArgs<string> args)
        {
            Drawable drawable = sender as Drawable;
            string effect = args.Value;

            // Only the "remove" effect leads to destruction; "picked", "unpicked" and "move" also
            // raise this event and are ignored.
            if (effect == "remove")
            {
                drawable.OnEffectDone -= OnButtonEffectDoneHandler;
                GuiElementFactory.Destroy(drawable, false);
                // Remaining buttons slide left to close the gap.
                UpdatePositions();
            }
        }

        private void UpdatePositions()
        {
            int index = 0;
            foreach (var button in _members.Keys)
            {
                // After the middle of three buttons is removed, the last one eases from 345 to 207
                // over 0.5 seconds.
                int newX = MEMBER_WIDTH * index++ + MEMBER_WIDTH / 2;
                if (button.X != newX)
                {
                    button.AddEffect("move", new EaseEffect("X", button.X, newX, 0.5f));
                    button.StartEffect("move");
                }
            }
        }

        /// <summary>
        /// Called when the member is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="T:EventArgs"/> instance containing the event data.</param>
        private void OnButtonClickedHandler(object sender, System.EventArgs args)
        {
            if (sender is Button)
            {
                Button member = sender as Button;
                // Scale is reset even when the activation below is blocked.
                member.StartEffect("unpicked");
                Character character = _members[member];

                if (_interactable && this.MayTriggerAction())
                {
                    ActivateCharacter(character);
                }
            }
        }

        /// <summary>
        /// Called when the button is picked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="T:ItemEventArgs"/> instance containing the event data.</param>
        private void OnButtonPickedHandler(object sender, GalsaNia.Game.Core.Util.EventArguments.ItemEventArgs<bool> args)
        {
            if (sender is Button)
            {
                Button member = sender as Button;
                member.StartEffect(args.Value ? "picked" : "unpicked");
            }
        }

        private static void ActivateCharacter(Character character)
        {
            // Activation is sent as a message to the character's logic and changes no view state
            // itself.
            character.GetLogic().Send("character.Activate", null);
        }

        private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
        {
            // Recomputes the cached flag from the event arguments each time the control's
            // interaction block changes.
            _interactable = args.MayInteract(BlockOperations.None);
        }
    }
}
