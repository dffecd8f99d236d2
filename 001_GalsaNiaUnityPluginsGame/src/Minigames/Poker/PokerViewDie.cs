/*
 * Shows the five poker dice as buttons on a fading background panel and lets the player pick which
 * dice to reroll. Start builds the panel and dice, UpdateRoll copies a roll's faces onto them, and
 * EnableInput makes them clickable while handing over the reroll view that is told whether any die
 * is selected. Stop destroys everything and sets a flag, and after that every other method does
 * nothing until Start runs again. Pause and Resume hide and show the panel, and they restore
 * clickability only while input is enabled.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	internal class PokerViewDie : AbstractPokerView
	{
		private List<Button> _dices = new List<Button>();

		private NinePatch _background;

		private PokerRerollView _rerollView;

		private bool _input;

		private bool _stopped;

		/// <summary>
		/// Yields the indices (0–4) of the selected dice, or nothing once the view is stopped; it
		/// is re-evaluated on each enumeration.
		/// </summary>
		internal IEnumerable<int> SelectedDices
		{
			get
			{
				if (_stopped)
				{
					yield break;
				}
				for (int i = 0; i < _dices.Count; i++)
				{
					if (_dices[i].Selected)
					{
						yield return i;
					}
				}
			}
		}

		public PokerViewDie(MgPoker owner)
			: base(owner)
		{
		}

		public override void Start(GuiSystem guiSystem, GuiElementFactory factory)
		{
			base.Start(guiSystem, factory);
			_background = factory.CreatePropertyBound<NinePatch>("Minigames/Poker/DieBackground", _guiSystem.SafeFrame);
			_background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
			_background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
			_background.Visible = false;
			// Clears the list first, so a Start that follows a Stop does not keep stale buttons.
			_dices.Clear();
			for (int i = 1; i <= 5; i++)
			{
				Button item = factory.CreatePropertyBound<Button>("Minigames/Poker/DieBtn", _background);
				item.SetSpecialMode();
				item.AddEffect("focus", new EaseEffect("Scale", 1f, 1.2f));
				item.AddEffect("unfocus", new EaseEffect("Scale", 1.2f, 1f));
				item.BaseWidth = 100;
				item.BaseHeight = 100;
				item.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Guide);
				item.OnClicked += OnDieClicked;
				// Dice stay inert until EnableInput, which also supplies the reroll view that
				// OnDieClicked needs.
				item.Pickable = false;
				item.Clickable = false;
				// Every die shows face 6 until the first UpdateRoll.
				SetDie(item, 6);
				int num = _background.Width - 25;
				// Integer math spreads the dice num/5 apart around the panel centre; e.g. a width
				// of 525 gives num 500, and with a die width of 100 the X values are -215, -115,
				// -15, 85, 185.
				item.X = num / -2 + i * (num / 5) - item.Width / 2 - 15;
				_dices.Add(item);
			}
			_background.Show(false);
			_stopped = false;
		}

		public override void Stop()
		{
			if (!_stopped)
			{
				// The flag is set before teardown, so a second Stop and any later call return at
				// once.
				_stopped = true;
				_background.Hide(false);
				_factory.Destroy(_background);
				foreach (Button dice in _dices)
				{
					_factory.Destroy(dice);
				}
				_background = null;
				_dices.Clear();
				base.Stop();
			}
		}

		public override void Pause()
		{
			if (!_stopped)
			{
				_background.Hide(false);
				// Only touches clickability while input is enabled, so pausing a read-only roll
				// leaves the dice inert on Resume.
				if (_input)
				{
					foreach (Button dice in _dices)
					{
						dice.Clickable = false;
						dice.Pickable = false;
					}
				}
			}
		}

		public override void Resume()
		{
			if (!_stopped)
			{
				_background.Show(false);
				if (_input)
				{
					foreach (Button dice in _dices)
					{
						dice.Clickable = true;
						dice.Pickable = true;
					}
				}
			}
		}

		public void UpdateRoll(PokerRoll roll)
		{
			if (!_stopped)
			{
				// Assumes exactly five dice and roll slots 0–4. Clearing the selection keeps the
				// previous choice from carrying over to the new roll.
				for (int i = 0; i < 5; i++)
				{
					SetDie(_dices[i], roll.GetRollAt(i));
					_dices[i].Unselect();
				}
			}
		}

		private void SetDie(Button b, int roll)
		{
			// Three state names: the first two both use the "_n" name for that face and the third
			// uses "_s".
			b.StateNames = new string[3]
			{
			"dice" + roll + "_n",
			"dice" + roll + "_n",
			"dice" + roll + "_s"
			};
		}

		public override void Show()
		{
		}

		public override bool HasInput()
		{
			return false;
		}

		private void OnDieClicked(object sender, EventArgs args)
		{
			Button button = sender as Button;
			if (button != null)
			{
				if (button.Selected)
				{
					button.Unselect();
				}
				else
				{
					button.Select();
				}
				// Reports after every toggle whether at least one die is selected, so the reroll
				// view can react at once.
				if (SelectedDices.Count() > 0)
				{
					_rerollView.DicesSelected(true);
				}
				else
				{
					_rerollView.DicesSelected(false);
				}
			}
		}

		internal void EnableInput(PokerRerollView view)
		{
			if (!_stopped)
			{
				_input = true;
				_rerollView = view;
				foreach (Button dice in _dices)
				{
					dice.Clickable = true;
					dice.Pickable = true;
				}
			}
		}

		internal void DisableInput()
		{
			if (!_stopped)
			{
				_input = false;
				foreach (Button dice in _dices)
				{
					dice.Clickable = false;
					dice.Pickable = false;
				}
			}
		}
	}
}
