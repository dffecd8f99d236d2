/*
 * Shows one modal notification at a time: a full-screen no-click layer, a small or big background
 * picked by message height, the message label, and one button per option laid out in a row along
 * the bottom. Calling Show while a notification is active hides it and stores the new one as
 * pending; when a background's "hide" effect finishes, OnEffectDoneHandler shows the pending one.
 * Init order matters: the backgrounds take their depth from the no-click layer, the margins are
 * children of the backgrounds, and the message starts under the small margin. Each Show pushes the
 * current background as picking root and Hide pops it; with controller input the first option is
 * picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class NotificationView : AbstractApplicationComponent
    {
        /// <summary>
        /// Supplies the text colors given to option buttons.
        /// </summary>
        private NotificationSettings _settings;

        private GuiSprite _noClickLayer;
        /// <summary>
        /// Points to whichever of the small or big background is in use; null until the first Show.
        /// </summary>
        private GuiSprite _background;
        private GuiSprite _backgroundSmall;
        private GuiSprite _backgroundBig;

        /// <summary>
        /// Always the margin that belongs to the current background.
        /// </summary>
        private Margin _margin;
        private Margin _marginSmall;
        private Margin _marginBig;

        private Label _msg;
        private GuiSprite _indicator;

        /// <summary>
        /// Non-null while a notification is shown; the pending one waits for the hide effect to
        /// finish.
        /// </summary>
        private INotificationData _notification;
        private INotificationData _pendingNotification;

        /// <summary>
        /// Maps each option button to its option; the keys give the layout order and the first
        /// button to pick.
        /// </summary>
        private Dictionary<LabelButton, NotificationOption> _options = new Dictionary<LabelButton, NotificationOption>();

        public NotificationView(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            InitSettings();

            InitNoClickLayer();
            InitBackgroundSmall();
            InitBackgroundBig();
            InitMargins();
            InitMsg();

            base.Init();
        }

        private void InitSettings()
        {
            // The asset path is built from the runtime type name, so a subclass would load its own
            // settings.
            _settings = Application.GuiSystem.LoadGlobalSettings<NotificationSettings>(GetType().Name + "/Settings");
        }
        private void InitNoClickLayer()
        {
            _noClickLayer = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/NoClickLayer", Application.GuiSystem.Screen);
            _noClickLayer.AddShowEffect(EffectFactory.AlphaFade(0.0f, 0.3f, 0.3f, false, true));
            _noClickLayer.AddHideEffect(EffectFactory.AlphaFade(0.3f, 0.0f, 0.3f, false, true));
            // Both backgrounds use one less than this depth.
            _noClickLayer.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Info);
            _noClickLayer.Visible = false;
        }
        private void InitBackgroundSmall()
        {
            _backgroundSmall = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/BacgroundSmall", Application.GuiSystem.SafeFrame);
            _backgroundSmall.AddShowEffect(EffectFactory.AlphaFadeIn(0.3f, true, true));
            _backgroundSmall.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f, true, true));
            _backgroundSmall.OnEffectDone += OnEffectDoneHandler;
            _backgroundSmall.ZDepth = _noClickLayer.ZDepth - 1;
            _backgroundSmall.Visible = false;
            _backgroundSmall.Pickable = false;
            _backgroundSmall.UpdatePropertiesOnChange = false;
            // Scales the asset size by TextScale and rounds down, e.g. a width of 401 with
            // TextScale 1.25 gives 501.
            _backgroundSmall.Width = Mathf.FloorToInt(_backgroundSmall.Width * Application.TextScale);
            _backgroundSmall.Height = Mathf.FloorToInt(_backgroundSmall.Height * Application.TextScale);
        }
        private void InitBackgroundBig()
        {
            _backgroundBig = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>(GetType().Name + "/BacgroundBig", Application.GuiSystem.SafeFrame);
            _backgroundBig.AddShowEffect(EffectFactory.AlphaFadeIn(0.3f, true, true));
            _backgroundBig.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f, true, true));
            _backgroundBig.OnEffectDone += OnEffectDoneHandler;
            _backgroundBig.ZDepth = _noClickLayer.ZDepth - 1;
            _backgroundBig.Visible = false;
            _backgroundBig.Pickable = false;
            _backgroundBig.UpdatePropertiesOnChange = false;
            _backgroundBig.Width = Mathf.FloorToInt(_backgroundBig.Width * Application.TextScale);
            _backgroundBig.Height = Mathf.FloorToInt(_backgroundBig.Height * Application.TextScale);
        }
        private void InitMargins()
        {
            // Each margin is a child of its own background, so switching backgrounds also switches
            // margins.
            _marginSmall = Application.GuiElementFactory.CreatePropertyBound<Margin>(GetType().Name + "/MarginSmall", _backgroundSmall);
            _marginBig = Application.GuiElementFactory.CreatePropertyBound<Margin>(GetType().Name + "/MarginBig", _backgroundBig);

            _marginSmall.UpdatePropertiesOnChange = false;
            _marginSmall.Bottom = Mathf.FloorToInt(_marginSmall.Bottom * Application.TextScale);
            _marginSmall.Left = Mathf.FloorToInt(_marginSmall.Left * Application.TextScale);
            _marginSmall.Right = Mathf.FloorToInt(_marginSmall.Right * Application.TextScale);
            _marginSmall.Top = Mathf.FloorToInt(_marginSmall.Top * Application.TextScale);

            _marginBig.UpdatePropertiesOnChange = false;
            _marginBig.Bottom = Mathf.FloorToInt(_marginBig.Bottom * Application.TextScale);
            _marginBig.Left = Mathf.FloorToInt(_marginBig.Left * Application.TextScale);
            _marginBig.Right = Mathf.FloorToInt(_marginBig.Right * Application.TextScale);
            _marginBig.Top = Mathf.FloorToInt(_marginBig.Top * Application.TextScale);
        }
        private void InitMsg()
        {
            // The label starts under the small margin; UpdateBackground re-parents it when the
            // background changes.
            _msg = Application.GuiElementFactory.CreatePropertyBound<Label>(GetType().Name + "/Message", _marginSmall);
            _msg.WordWrapMode = GlyphMesh.WrapMode.Block;
            _msg.Visible = false;
            _msg.Pickable = false;
            _msg.UpdatePropertiesOnChange = false;
            _msg.FontSize = Mathf.FloorToInt(_msg.FontSize * Application.TextScale);
        }

        /// <summary>
        /// Creates the indicator on demand for controller or touch input and destroys it for any
        /// other input. It is attached to the current background and hidden until Show finds a
        /// pick.
        /// </summary>
        private void UpdateIndicator(Config.InputType input)
        {
            if (input == Config.InputType.Controller || input == Config.InputType.Touch)
            {
                if (_indicator == null)
                {
                    _indicator = Application.GuiElementFactory.Create<GuiSprite>(GetType().Name + "/Indicator", _background);
                    _indicator.TextureAtlas = Application.GuiSystem.GetTexture("Common/selection_indicator");
                    _indicator.HAnchor = Container.HorizontalAlignment.Left;
                    _indicator.HOrigin = Container.HorizontalAlignment.Right;
                    _indicator.VAnchor = Container.VerticalAlignment.Center;
                    _indicator.VOrigin = Container.VerticalAlignment.Center;
                    _indicator.X = -5;
                    _indicator.Width = 30;
                    _indicator.Height = 15;
                    _indicator.ZDepth = _background.ZDepth - 1;
                    _indicator.Visible = false;
                    _indicator.Pickable = false;
                }
            }
            else
            {
                if (input != Config.InputType.Controller && input != Config.InputType.Touch && _indicator != null)
                {
                    Application.GuiElementFactory.Destroy(_indicator);
                    _indicator = null;
                }
            }
        }

        public bool IsActive()
        {
            return _notification != null;
        }

        /// <summary>
        /// Reacts only to the "hide" effect. A pending notification is shown once hiding is done;
        /// otherwise leftover options are cleared if nothing is active.
        /// </summary>
        private void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
        {
            if (args.Value == "hide")
            {
                if (_pendingNotification != null)
                {
                    Show(_pendingNotification);
                }
                else
                {
                    if (_notification == null)
                    {
                        ClearOptions();
                    }
                }
            }
        }
        /// <summary>
        /// Example: a background 600 wide with margins of 20 left and 20 right leaves 560 for text.
        /// </summary>
        private int GetMaxTextWidth()
        {
            return _background.Width - (_margin.Left + _margin.Right);
        }
        private int GetMaxHeight()
        {
            return _background.Height - (_margin.Top + _margin.Bottom);
        }

        /// <summary>
        /// The old background is hidden at once, without its hide effect. The message is moved
        /// under the new margin and its wrap width recalculated, so its height reflects the new
        /// width.
        /// </summary>
        private void UpdateBackground(GuiSprite background, Margin margin)
        {
            if (_background != null && _background.Visible)
            {
                _background.Visible = false;
            }

            _background = background;
            _margin = margin;

            _msg.Parent = _margin;
            _msg.WordWrapWidth = GetMaxTextWidth();
        }

        /// <summary>
        /// While a notification is active, the new one only becomes pending and is shown after the
        /// hide effect; a later call in that window replaces it.
        /// </summary>
        public void Show(INotificationData notification)
        {
            if (_notification != null)
            {
                Hide();
                _pendingNotification = notification;
            }
            else
            {
                Show(notification.GetContentLocaKey(), notification.GetOptions().ToArray());
                _notification = notification;
                _pendingNotification = null;
            }
        }
        /// <summary>
        /// Needs an earlier Show, because it uses _background. The indicator reference is cleared,
        /// so the next Show creates a new one.
        /// </summary>
        public void Hide()
        {
            Application.GuiSystem.PopPickingRoot(_background);
            if (Application.InputManager.IsController())
            {
                Application.GuiSystem.ClearPicking();
            }
            _background.Hide();
            _noClickLayer.Hide();
            ClearOptions();

            if (_indicator != null)
            {
                _indicator = null;
            }

            _notification = null;
        }

        /// <summary>
        /// In controller mode, the first option is picked again on any frame where nothing is
        /// picked.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            // fix for missing PickSet in controller!?!?!?!?
            if (Application.InputManager.IsController() && !Application.GuiSystem.HasPicks())
            {
                if (_options.Count > 0)
                {
                    Application.GuiSystem.PickDrawable(_options.Keys.First());
                }
            }
        }

        /// <summary>
        /// Handlers are removed and buttons made unpickable before they are destroyed, so a
        /// destroyed button cannot raise events here.
        /// </summary>
        private void ClearOptions()
        {
            foreach (var option in _options.Keys)
            {
                option.OnPicked -= OnOptionPickedHandler;
                option.OnClicked -= OnOptionClickedHandler;
                option.Pickable = false;
                Application.GuiElementFactory.Destroy(option);
            }

            _options.Clear();
        }

        /// <summary>
        /// Moves the indicator onto the picked label and places it one depth below it.
        /// </summary>
        private void OnOptionPickedHandler(object sender, EventArgs args)
        {
            if (_indicator != null && sender is Label)
            {
                Label l = sender as Label;
                _indicator.Parent = l;
                _indicator.ZDepth = l.ZDepth - 1;
            }
        }
        /// <summary>
        /// Ignores buttons that are not in the current option set.
        /// </summary>
        private void OnOptionClickedHandler(object sender, EventArgs args)
        {
            if (sender is LabelButton)
            {
                LabelButton option = sender as LabelButton;
                if (_options.ContainsKey(option))
                {
                    _options[option].RaiseSelected();
                }
            }
        }

        /// <summary>
        /// Starts with the small background and switches to the big one only if the message is
        /// taller than the small text area. It then builds the option buttons, centers them, sets
        /// up picking and shows everything.
        /// </summary>
        private void Show(string locaKey, params NotificationOption[] options)
        {
            ClearOptions();

            // Pops the root only when the background is the current one, so a root pushed by
            // another view is not removed.
            if (_background != null && Application.GuiSystem.CurrentPickingRoot == _background)
            {
                // remove old options from picking root
                Application.GuiSystem.PopPickingRoot(_background);
            }

            UpdateBackground(_backgroundSmall, _marginSmall);
            UpdateIndicator(Application.Config.Data.Input);

            _msg.LocaKey = locaKey;

            // The height is read after LocaKey is set, using the wrap width set by
            // UpdateBackground.
            if (_msg.Height > GetMaxHeight())
            {
                UpdateBackground(_backgroundBig, _marginBig);
            }

            int width = 0;
            foreach (var item in options)
            {
                LabelButton option = Application.GuiElementFactory.Create<LabelButton>(GetType().Name + "/Option(" + item.LocaKey + ")", _margin);
                option.VAnchor = Container.VerticalAlignment.Bottom;
                option.VOrigin = Container.VerticalAlignment.Bottom;
                option.FontName = _msg.FontName;
                option.FontSize = _msg.FontSize;
                option.LocaKey = item.LocaKey;
                option.OnPicked += OnOptionPickedHandler;
                option.OnClicked += OnOptionClickedHandler;
                option.Colors = _settings.TextColors;
                option.ZDepth = _background.ZDepth - 1;

                width += option.Width;
                _options.Add(option, item);
            }

            // Each option gets a 20 pixel gap plus the indicator width, trailing gap included, and
            // the block is centered. Example: text width 560, buttons 100 and 80, indicator 30:
            // the gap is 50, rest = 560 - 100 - 180 = 280, so X is 140 and then 140 + 100 + 50 =
            // 290.
            int indicatorWidth = 20 + (_indicator != null ? _indicator.Width : 0);

            int offset = indicatorWidth * _options.Count;
            int rest = GetMaxTextWidth() - offset - width;
            int left = rest / 2;

            foreach (var option in _options.Keys)
            {
                option.X = left;
                left = left + option.Width + indicatorWidth;
            }

            // The no-click layer takes clicks only for non-controller input.
            _noClickLayer.Pickable = !Application.InputManager.IsController();
            Application.GuiSystem.PushPickingRoot(_background);

            // Existing picks are cleared first, so the first option becomes the only pick.
            if (Application.InputManager.IsController())
            {
                // fix for missing PickSet in controller!?!?!?!?
                if (Application.GuiSystem.HasPicks())
                {
                    Application.GuiSystem.ClearPicking();
                }

                if (_options.Count > 0)
                {
                    Application.GuiSystem.PickDrawable(_options.Keys.First());
                }
            }

            // Not shown again if already visible, so its fade does not restart when one
            // notification follows another.
            if(!_noClickLayer.Visible)
            {
                _noClickLayer.Show();
            }
            _background.Show();
            _msg.Show();
            // The indicator is shown only when something is picked for it to mark.
            if (_indicator != null)
            {
                if (Application.GuiSystem.HasPicks())
                {
                    _indicator.Show();
                }
                else
                {
                    _indicator.Hide();
                }
            }
        }
    }
}
