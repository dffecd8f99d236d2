/*
 * Shows the dialog system's current choices as a list of pickable options and reports the chosen
 * index back to it. Game-context events from the dialog system and the sequence player drive Show
 * and Hide. Show rebuilds the options: plain text becomes labels on a nine-patch background, and
 * markup text goes through the markup parser. Hide fades the background, and the background's
 * "hide" effect-done callback then destroys the options. When every option is markup, the
 * background stays hidden and the options are shown and destroyed directly. Under controller or
 * touch input, a selection indicator sprite is moved next to whichever label is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.Game.Core.Game;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.View.Properties;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    public class DialogView : AbstractScreenView, IGuiMarkupResourceProvider
    {
        private const float FADE_TIME = 0.3f;
        private const int INDICATOR_OFFSET = 10;

        /// <summary>
        /// Default label tint. Labels get this plus 0.25 per component as their highlight color.
        /// </summary>
        private Color COLOR_DEFAULT = new Color(0.98f, 0.74f, 0.38f);
        /// <summary>
        /// Unity Color arithmetic is component-wise, so this is 0.75 on every channel including
        /// alpha: picked labels turn grey and partly transparent.
        /// </summary>
        private Color COLOR_PICKED = Color.white - Color.white * 0.25f;

        private GlobalDialogSettings _settings;
        private DialogSystem _dialogSystem;
        private ActionSequencePlayer _seqencePlayer;
        private GuiMarkupParser _parser;

        private bool _active;
        private bool _visible;
        private NinePatch _background;

        /// <summary>
        /// Width computed by the last CreateOptions, kept equal to the background width.
        /// </summary>
        public int _backgroundWidth;

        private List<Container> _options = new List<Container>();
        /// <summary>
        /// Counts options during CreateOptions so that each label's click handler captures its own
        /// position; it is -1 before the first build.
        /// </summary>
        private int _index = -1;

        private GuiSprite _indicator;

        /// <summary>
        /// True when every current option localizes to markup. Options are then parented to nothing
        /// instead of the background, and the background is not shown.
        /// </summary>
        private bool _isallmarkup = false;

        public DialogView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem)
        {
            // empty
        }

        public override void Init()
        {
            InitSettings();
            _parser = CreateMarkupParser(this);
            // The background and indicator are built only when settings load; the parser is
            // created either way, with this view as its provider of styles and resources.
            if (_settings != null)
            {
                InitBackground();
                UpdateIndicator(GuiSystem.Application.Config.Data.Input);
            }
            else
            {
                Debug.LogError(string.Format("[{0}] settings missing", Name));
            }
        }

        private void InitSettings()
        {
            _settings = GuiSystem.LoadGlobalSettings<GlobalDialogSettings>(Name + "/Settings");
        }

        private void InitBackground()
        {
            _background = GuiElementFactory.CreatePropertyBound<NinePatch>(Name + "/Background", GuiSystem.SafeFrame);
            // The OnEffectDone subscription below lets Hide defer clearing the options until this
            // fade-out finishes.
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(FADE_TIME, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(FADE_TIME, true, true));
            _background.OnEffectDone += OnBackgroundEffectDone;
            // Starts hidden; Show reveals it only when at least one option is plain text.
            _background.Visible = false;
        }

        private void UpdateIndicator(InputType input)
        {
            // Only controller and touch input get an indicator. Switching to any other input
            // destroys it, and switching back creates it again once.
            if (input == InputType.Controller || input == InputType.Touch)
            {
                if (_indicator == null)
                {
                    _indicator = GuiElementFactory.Create<GuiSprite>(Name + "/Indicator", _background);
                    _indicator.TextureAtlas = GuiSystem.GetTexture("Common/selection_indicator");
                    _indicator.Width = 30;
                    _indicator.Height = 15;
                    // One below the background's ZDepth, the same depth the labels use.
                    _indicator.ZDepth = _background.ZDepth - 1;
                    _indicator.Visible = false;
                    _indicator.Pickable = false;
                }
            }
            else
            {
                if (_indicator != null)
                {
                    GuiElementFactory.Destroy(_indicator, false);
                    _indicator = null;
                }
            }
        }

        public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
        {
            base.OnConfigChanged(oldConfig, newConfig);
            // Runs only when the input type actually changes or on the first config; the
            // indicator's presence then decides option widths and pick offsets in later builds.
            if (oldConfig == null && newConfig != null ||
                oldConfig.Input != newConfig.Input)
            {
                UpdateIndicator(newConfig.Input);
            }
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // Unsubscribes from the previous context before subscribing to the new one, so events
            // from an old dialog system or sequence player stop reaching this view.
            if (oldContext != null)
            {
                _dialogSystem.ActiveChanged -= OnDialogSystemActiveChanged;
                _seqencePlayer.ActiveChanged -= OnSequencePlayerActiveChanged;
                _dialogSystem = null;
                _seqencePlayer = null;
            }
            if (newContext != null)
            {
                _dialogSystem = newContext.DialogSystem;
                _seqencePlayer = newContext.SequencePlayer;
                _dialogSystem.ActiveChanged += OnDialogSystemActiveChanged;
                _seqencePlayer.ActiveChanged += OnSequencePlayerActiveChanged;
            }
        }

        private void OnDialogSystemActiveChanged(object sender, DialogSystemActiveChangedEventArgs e)
        {
            // Stored so the dialog can come back after a sequence ends; see
            // OnSequencePlayerActiveChanged.
            _active = e.Active;
            if (_active)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void OnSequencePlayerActiveChanged(object sender, SequencePlayerActiveChangedEventArgs e)
        {
            // A running sequence hides the dialog but leaves _active untouched. When the sequence
            // stops, the dialog reappears only if the dialog system is still active.
            if (e.Active)
            {
                Hide();
            }
            else if (_active)
            {
                Show();
            }
        }

        public override void Show()
        {
            // Requires the view to be hidden, the dialog system active and no sequence playing, so
            // repeated calls while shown do nothing.
            if (!_visible && _active && !_seqencePlayer.IsActive)
            {
                _visible = true;
                // Options are rebuilt on every show, which also recomputes _isallmarkup before the
                // background branch below reads it.
                UpdateOptions();
                if (!_isallmarkup)
                {
                    _background.Show(false);
                    GuiSystem.PushPickingRoot(_background);
                }
                _options.ForEach(option => option.Show(false));
                // Under controller input the first option is picked at once.
                if (GuiSystem.IsControllerInput() && _options.Count > 0)
                {
                    GuiSystem.PickDrawable(_options[0] as Drawable);
                }
                if (_indicator != null)
                {
                    _indicator.Show(false);
                }
            }
        }

        public override void Hide()
        {
            if (_visible)
            {
                _visible = false;
                // if it's all markups, then background is hidden, manually handle clear options
                if (_background.Visible)
                {
                    // Background path: the picking root pushed in Show is popped here, and
                    // OnBackgroundEffectDone destroys the options once the fade-out completes.
                    GuiSystem.PopPickingRoot(_background);
                    _background.Hide(false);
                }
                else
                {
                    // There is no background fade to wait for, so the options are hidden and
                    // destroyed right away; the indicator is not hidden on this path.
                    foreach (var option in _options)
                    {
                        option.Hide (false);
                    }
                    ClearOptions ();
                }
            }
        }

        private void OnBackgroundEffectDone(object sender, ItemEventArgs<string> args)
        {
            // Only the end of the hide effect matters; completion of the show effect is ignored.
            if (args.Value == "hide")
            {
                ClearOptions();
                if (_indicator != null)
                {
                    _indicator.Hide(false);
                }
            }
        }

        private void UpdateOptions()
        {
            // Clearing runs before CreateOptions recomputes _isallmarkup, so the old options are
            // destroyed using the flag they were built with.
            ClearOptions();
            CreateOptions();
        }

        private void CreateOptions()
        {
            // y is the next label's top edge. Example: with Padding 10, LineSpacing 5 and two
            // options 20 high, y goes 10, 35, 60, and the background height becomes 60 - 5 + 10 =
            // 65, which is padding, two rows, one gap and padding.
            int y = _settings.Padding;
            int maxWidth = 0;
            _isallmarkup = IsAllMarkup();

            _index = 0;
            Container option = null;
            String text;
            foreach (var item in _dialogSystem.Options)
            {
                text = Localize(item);
                if (_parser.IsMarkup(text))
                {
                    // Markup options are parented to the background only when some option is plain
                    // text; their position is not set from y here.
                    option = _parser.CreateFromMarkup(text, _isallmarkup ? null : _background) as Container;
                }
                else
                {
                    option = CreateLabel(y, text);
                }
                y += CalcHeight(option) + _settings.LineSpacing;
                // Each option's width is its widest nested container plus padding on both sides,
                // plus the indicator width and one more padding when an indicator exists. Example:
                // 200 wide, Padding 10 and indicator 30 give 200 + 20 + 40 = 260.
                maxWidth = Math.Max(maxWidth, CalcWidth(option) + 2 * _settings.Padding + (_indicator == null ? 0 : _indicator.Width + _settings.Padding));
                // Incremented after CreateLabel so that the next option's handler captures the
                // next index.
                _index++;
                _options.Add(option);
            }
            _background.Height = y - _settings.LineSpacing + _settings.Padding;
            _background.Width = maxWidth;
            _backgroundWidth = maxWidth;
        }

        private int CalcHeight(Container container)
        {
            // Returns the largest Height found in the container or any nested Container, not a
            // sum; children that are not containers are ignored.
            int maxHeight = container.Height;
            foreach (var child in container.Children)
            {
                if (child as Container != null)
                {
                    maxHeight = Math.Max(maxHeight, CalcHeight(child as Container));
                }
            }
            return maxHeight;
        }

        private int CalcWidth(Container container)
        {
            // Same as CalcHeight, but for Width.
            int maxWidth = container.Width;
            foreach (var child in container.Children)
            {
                if (child as Container != null)
                {
                    maxWidth = Math.Max(maxWidth, CalcWidth(child as Container));
                }
            }
            return maxWidth;
        }

        private bool IsAllMarkup()
        {
            // Localizes every option and stops at the first one that is not markup; with no
            // options it returns true.
            foreach (var item in _dialogSystem.Options)
            {
                if (!_parser.IsMarkup(Localize(item)))
                {
                    return false;
                }
            }
            return true;
        }

        private InteractableBorderdLabel CreateLabel(int y, string text)
        {
            InteractableBorderdLabel label = GuiElementFactory.Create<InteractableBorderdLabel>(Name + "/Option", _background);
            // Wrap width is a fraction of the safe frame's screen width when RelativeWidth is
            // positive, and the fixed Width setting otherwise.
            label.WordWrapWidth = (_settings.RelativeWidth > 0 ? Mathf.RoundToInt(GuiSystem.SafeFrame.ScreenRect.width * _settings.RelativeWidth) : _settings.Width);
            label.Text = text;
            label.X = _settings.Padding;
            label.Y = y;
            // Font size scales with the application text scale and is floored to a whole number.
            label.FontSize = Mathf.FloorToInt(_settings.FontSize * GuiSystem.Application.TextScale);
            label.Color = COLOR_DEFAULT;
            label.Alpha = 0;
            label.HighColor = COLOR_DEFAULT + Color.white * 0.25f;
            label.Pickable = true;
            label.ZDepth = _background.ZDepth - 1;
            label.OnPicked += OnPickChanged;
            // Captures the current _index, so this label selects its own position in the dialog
            // system's option list.
            label.OnClicked += GetClickedEventHandeler();
            return label;
        }

        private void ClearOptions()
        {
            // Nothing happens when no options exist, so picking is not cleared needlessly.
            if (_options.Count > 0)
            {
                if (GuiSystem.IsControllerInput())
                {
                    GuiSystem.ClearPicking(); // for the case of toggling between markup and label 
                }
                foreach (var option in _options)
                {
                    // Markup options are destroyed along with their children. Label options have
                    // their pick handler removed first. Any other option type is destroyed along
                    // with its children.
                    if (_isallmarkup)
                    {
                        GuiElementFactory.Destroy(option, true);
                    } 
                    else if (option as Label != null)
                    {
                        var label = option as Label;
                        label.OnPicked -= OnPickChanged;
                        GuiElementFactory.Destroy(label, false);
                    }
                    else
                    {
                        GuiElementFactory.Destroy(option, true);
                    }
                }
                _options.Clear();
            }
        }

        private void OnPickChanged(object sender, ItemEventArgs<bool> args)
        {
            // Other sender types are ignored.
            if (sender is InteractableBorderdLabel) 
            {
                var option = sender as InteractableBorderdLabel;
                option.Color = (args.Value ? COLOR_PICKED : COLOR_DEFAULT);
                
                if (_indicator != null)
                {
                    // When picked, the label shifts right to leave room for the indicator at X =
                    // Padding. Example: with Padding 10 and indicator width 30, the picked label
                    // sits at X = 50 and the indicator at X = 10; unpicking returns the label to X
                    // = 10.
                    option.X = (args.Value ? 2 * _settings.Padding + _indicator.Width : _settings.Padding);
                    _indicator.X = _settings.Padding;
                    _indicator.Y = option.Y + INDICATOR_OFFSET; //somehow there's a 10 pixels gap above, solved manually
                }
            }
        }

        public TextStyle GetTextStyle(string styleName)
        {
            // Returns the first style with exactly that name, or null if none matches.
            return _settings.Styles.Where(style => style.Name == styleName).FirstOrDefault();
        }

        public Texture GetTexture(string name)
        {
            // Textures and other resources requested through this provider are looked up under the
            // "Choices/" prefix.
            return LoadResource<Texture>("Choices/" + name);
        }
        
        public T GetResource<T>(string id) where T : UnityEngine.Object
        {
            return LoadResource<T>("Choices/" + id);
        }

        public EventHandler GetClickedEventHandeler()
        {
            // Copies _index into a local so the closure keeps the value it had when the handler
            // was made, not the later count.
            int optioIndex = _index;
            return (object sender, EventArgs args) => {
                _dialogSystem.SelectOption(optioIndex);
            };
        }

        public EventHandler<ItemEventArgs<bool>> GetPickedEventHandeler()
        {
            return OnPickChanged;
        }
    }
}
