/*
 * Shows one bordered label with hover text for what the pointer is over in the game. Changes to
 * the hovered item or the held item on the current GameContext trigger UpdateMouseOverText. That
 * method prefers the hovered game item's localized text, which depends on the held item, and falls
 * back to the GUI tooltip only when no item is hovered. Visibility also follows the sequence
 * player's blocking state, so the label stays hidden while a sequence blocks. Init creates the
 * label, so it must run before any text is set or the view is shown or hidden.
 */
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class MouseOverTextView : AbstractScreenView
    {
        private GameContext _context;
        private BorderedLabel _mouseOverTextLabel;

        /// <summary>
        /// Holds the last computed text. An empty string means there is nothing to show.
        /// </summary>
        private string _mouseOverText = "";

        /// <summary>
        /// Write-only. A null value hides the label, but an empty string leaves it visible, so
        /// UpdateMouseOverText calls Hide itself in the empty case.
        /// </summary>
        public string MouseOverText
        {
            set
            {
                _mouseOverTextLabel.Text = value;
                _mouseOverTextLabel.Visible = value != null;
            }
        }

        public MouseOverTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem)
        {
        }

        public override void Init()
        {
            InitMouseOverLabel();
        }

        private void InitMouseOverLabel()
        {
            _mouseOverTextLabel = GuiElementFactory.CreatePropertyBound<BorderedLabel>(Name + "/MouseOverText", GuiSystem.SafeFrame);
            _mouseOverTextLabel.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
            _mouseOverTextLabel.FontName = "shadow";
            _mouseOverTextLabel.UpdatePropertiesOnChange = false;
            // Scales the default size by the application's text scale and rounds down. For
            // example, size 20 at scale 1.25 becomes 25, and at 0.75 it becomes 15.
            _mouseOverTextLabel.FontSize = Mathf.FloorToInt(_mouseOverTextLabel.FontSize * GuiSystem.Application.TextScale);
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Unsubscribes from the old context first, so a replaced context no longer drives this
            // view.
            if (oldContext != null)
            {
                oldContext.HandItemChanged -= OnHandItemChanged;
                oldContext.MouseOverItemChanged -= OnMouseOverItemChanged;
                oldContext.SequencePlayer.BlockingChanged -= OnSequencePlayerBlockingChanged;
            }
            if (newContext != null)
            {
                newContext.HandItemChanged += OnHandItemChanged;
                newContext.MouseOverItemChanged += OnMouseOverItemChanged;
                newContext.SequencePlayer.BlockingChanged += OnSequencePlayerBlockingChanged;
            }
            // Stored after wiring. While it is null, UpdateMouseOverText does nothing.
            _context = newContext;
        }

        private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            UpdateMouseOverText();
        }

        private void OnMouseOverItemChanged(GameContext sender, GameContext.ItemChangedEventArgs args)
        {
            UpdateMouseOverText();
        }

        public void UpdateMouseOverText()
        {
            if (_context != null)
            {
                // Reset first, so text from a previous hover never lingers when neither source
                // yields any.
                _mouseOverText = "";
                var mouseOverItem = _context.MouseOverItem;
                var handItem = _context.HandItem;
                if (mouseOverItem != null)
                {
                    var mouseOverText = mouseOverItem.GetCurrentMouseOverText(handItem);
                    // A null result from the item leaves the text empty, and the label is then
                    // hidden.
                    if (mouseOverText != null)
                    {
                        _mouseOverText = Localize(mouseOverText);
                    }
                }
                else if (GuiSystem.HasPicks())
                {
                    // Consulted only when no game item is hovered. A hovered item without text
                    // does not fall back to the tooltip.
                    _mouseOverText = GuiSystem.GetToolTip();
                }

                MouseOverText = _mouseOverText;
                if (_mouseOverText != "")
                {
                    // The label text was already updated above. While blocked, the label is only
                    // hidden, so it can reappear with current text once blocking ends.
                    if (_context.SequencePlayer.IsBlocking)
                    {
                        Hide();
                        return;
                    }
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        public override void Hide()
        {
            _mouseOverTextLabel.Visible = false;
        }

        public override void Show()
        {
            _mouseOverTextLabel.Visible = true;
        }

        private void OnSequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e)
        {
            // Unblocking shows the label without re-checking whether its current text is empty.
            if (e.Blocking)
                Hide();
            else
            {
                Show();
            }
        }
    }
}
