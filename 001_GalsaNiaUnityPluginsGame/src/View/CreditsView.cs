/*
 * Shows scrolling credits read from a per-language credits.xml over a black, fading background.
 * Show attaches the background to the screen, places the content just below the screen bottom and
 * registers input; when the background's show effect ends, the XML is opened, UpdateContent
 * creates the first labels and scrolling begins. Each OnUpdate moves the content up, destroys
 * labels that left the top, reads more XML until the visible area is filled, and finishes once the
 * whole laid-out height has scrolled past. Finishing, cancelling by input and a missing file all
 * end in Unload, which closes the reader, hides the view and either returns to the main menu or
 * reports the result to a callback.
 */
using System;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;
using System.IO;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// The credits view.
    /// </summary>
    [ApplicationComponents.RequireApplicationComponent(typeof(GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem))]
    public class CreditsView : AbstractApplicationComponent
    {
        private const string VALUE_ATTR = "value";

        /// <summary>
        /// Stays false until the XML has been opened, so the content does not move during the
        /// background fade-in.
        /// </summary>
        private bool _scroll = false;
        private bool _active = false;
        /// <summary>
        /// True for the parameterless Show and false for the callback form; decides whether Unload
        /// switches to MainMenu and whether SelectAction also cancels.
        /// </summary>
        private bool _changeStates = true;
        private ImageCrossFader _background;
        private GuiSprite _credits;
        private GlobalCreditsSettings _settings;
        /// <summary>
        /// Called at most once per run with Success, Failed or Canceled, then cleared.
        /// </summary>
        private ApplicationActionCompleteCallback _actionCallback;
        /// <summary>
        /// Height laid out so far; the run ends once _credits.Y falls below its negative.
        /// </summary>
        private int _yMax = -1;

        /// <summary>
        /// Reader state for streaming credits.xml; opened after the fade-in and closed in Clear.
        /// </summary>
        private StreamReader _stream;
        private XmlTextReader _xml;
        /// <summary>
        /// Layout cursor inside the content sprite: the top of the next label.
        /// </summary>
        private int _y;
        /// <summary>
        /// Set by a group element and cleared only by the next title or function element.
        /// </summary>
        private bool _isInGoup;
        /// <summary>
        /// Bottom of the last group name placed; _pos is that name's column within its row, 0 to 2.
        /// </summary>
        private int _lasty;
        private int _pos;
        /// <summary>
        /// Kept as a float so sub-pixel movement accumulates across frames before being cast to the
        /// integer Y.
        /// </summary>
        private float _scrollPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreditsView"/> class.
        /// </summary>
        /// <param name="application">The application (Context).</param>
        public CreditsView(AbstractGameApplication application)
            : base(application) { }

        public override void Init()
        {
            // Settings must load first, since the content sprite takes its width and fonts from
            // them.
            _settings = Application.GuiSystem.LoadGlobalSettings<GlobalCreditsSettings>("CreditsView/Settings");
            InitBackground();
            InitCreditsSprite();
            base.Init();
        }

        private void InitBackground()
        {
            _background = Application.GuiElementFactory.Create<ImageCrossFader>("Credits/Background", Application.GuiSystem.Screen);
            _background.Saturation = 0.5f;
            _background.Width = Application.GuiSystem.Screen.Width;
            _background.Height = Application.GuiSystem.Screen.Height;
            _background.ZDepth = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.POINT_OF_COLLAPSE - 1);
            _background.Color = Color.black;
            _background.Parent = Application.GuiSystem.Screen;
            _background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _background.OnEffectDone += OnBackgroundEffectDoneHandler;
            // The background ends up detached, so IsActive is false until Show attaches it again.
            _background.Parent = null;
        }



        private void OnBackgroundEffectDoneHandler(object sender, GalsaNia.Game.Core.Util.EventArguments.ItemEventArgs<string> args)
        {
            // The XML is opened only after the fade-in ends, so labels start appearing once the
            // background is fully shown.
            if (args.Value == "show")
            {
                InitCreditsFromXml();
            }

            // After the fade-out, every created label is destroyed.
            if (args.Value == "hide")
            {
                foreach (var credit in _credits.Children)
                {
                    Application.GuiElementFactory.Destroy(credit, false);
                }
            }
        }

        private void InitCreditsFromXml()
        {
            // Load from Xml
            string lang = Application.Config.Data.TextLang != Config.OFF_VALUE ? Application.Config.Data.TextLang : Application.Config.Data.SpeachLang;
            // The text language is used unless it equals Config.OFF_VALUE, in which case the
            // speech language selects the folder holding credits.xml.
            string path = PathUtil.CombinePath(PathUtil.GetLangBasePath(), lang, "credits.xml");

            if (File.Exists(path))
            {
                _stream = new StreamReader(path);
                _xml = new XmlTextReader(_stream);
                // With no XmlResolver, external DTDs and entities referenced by the file are not
                // fetched.
                _xml.XmlResolver = null;
                // The first fill happens before scrolling is enabled.
                UpdateContent();
                _scroll = true;
            }
            else
            {
                // A missing file reports Failed to a waiting callback and unloads at once.
                Debug.LogWarning(string.Format("{0} : credits could not be found!!!", path));
                if (_actionCallback != null)
                {
                    _actionCallback(ApplicationActionResult.Failed);
                    _actionCallback = null;
                }
                Unload();
            }
        }

        private void UpdateContent()
        {
            // removes the items which have moved off screen
            foreach (var item in _credits.Children)
            {
                // Labels whose bottom edge is above the screen top are destroyed.
                if ((item.ScreenRect.yMax < 0))
                {
                    Application.GuiElementFactory.Destroy(item, false);
                }    
            }

            // Elements are read only while the cursor is above the visible bottom in content
            // space, which is the screen height plus how far the content has scrolled past the
            // top; with a screen 1080 high and _credits.Y at -500, reading stops once _y reaches
            // 1580 or the file ends.
            if (_xml != null)
            {
                // fill the screen
                while (_y < (Application.GuiSystem.Screen.Height + (_credits.Y < 0 ? -_credits.Y : 0)) && _xml.Read())
                {
                    XmlNodeType nType = _xml.NodeType;
                    if (nType == XmlNodeType.Element) //The node is an element.
                    {
                        // This holds the element name; after MoveToNextAttribute, _xml.Value is
                        // the element's first attribute value, used as the label text.
                        string attribute = _xml.Name;
                        _xml.MoveToNextAttribute();
                        if (attribute.Equals("title"))
                        {
                            // A title or function that follows a partly filled group row first
                            // moves the cursor below that row.
                            if (_isInGoup && _pos > 0)
                            {
                                _y = _lasty;
                            }
                            _y += _settings.ElementPadding;
                            _y = CreateTitleLabel(_y, _xml.Value);
                            _isInGoup = false;
                            _pos = 0;
                        }
                        else if (attribute.Equals("function"))
                        {
                            if (_isInGoup && _pos > 0)
                            {
                                _y = _lasty;
                            }
                            _y += _settings.FunctionPadding;
                            _y = CreateFunctionLabel(_y, _xml.Value);
                            _isInGoup = false;
                            _pos = 0;
                        }
                        else if (attribute.Equals("group"))
                        {
                            // Only opening tags are handled, so grouping lasts until the next
                            // title or function.
                            _isInGoup = true;
                        }
                        else if (attribute.Equals("name"))
                        {
                            if (!_isInGoup)
                            {
                                _y += _settings.NamePadding;
                                _y = CreateNameLabel(_y, _xml.Value);
                            }
                            else
                            {
                                // Group names go three per row, left, center and right, all at the
                                // same _y, and only the first in a row adds NamePadding; after the
                                // third, _y moves to the row's bottom and _pos returns to 0, so
                                // with four names three fill one row and the fourth starts a new
                                // row at the left.
                                Container.HorizontalAlignment hAlign = Container.HorizontalAlignment.Left;
                                if (_pos == 0)
                                {
                                    _y += _settings.NamePadding;
                                }
                                else if (_pos == 1)
                                {
                                    hAlign = Container.HorizontalAlignment.Center;
                                }
                                else if (_pos == 2)
                                {
                                    hAlign = Container.HorizontalAlignment.Right;
                                }
                                this._lasty = CreateNameLabel(_y, _xml.Value, "group", hAlign);
                                _pos++;
                                if (_pos == 3)
                                {
                                    _pos %= 3;
                                    _y = _lasty;
                                }
                            }
                        }
                    }
                }
                // Once the file is exhausted, this is the full content height.
                _yMax = _y;
            }
        }

        private void InitCreditsSprite()
        {
            // The content is a child of the background, so it is attached and detached together
            // with it.
            _credits = Application.GuiElementFactory.Create<GuiSprite>("Credits/Content", _background);
            _credits.HAnchor = Container.HorizontalAlignment.Center;
            _credits.HOrigin = Container.HorizontalAlignment.Center;
            _credits.VAnchor = Container.VerticalAlignment.Top;
            _credits.VOrigin = Container.VerticalAlignment.Top;
            _credits.Visible = false;
            _credits.ZDepth = _background.ZDepth - 1;
            _credits.Parent = _background;
            _credits.Width = _settings.ContentWidth;
        }

        /// <summary>
        /// Called when the aplication state has changed.
        /// </summary>
        /// <param name="oldState">The old state.</param>
        /// <param name="newState">The new state.</param>
        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            // Entering Credits shows the view with state changes enabled; returning to Start while
            // active cancels it.
            if (newState == ApplicationState.Credits && !IsActive())
            {
                Show();
            }
            else if (newState == ApplicationState.Start && IsActive())
            {
                Cancel();
            }
        }

        /// <summary>
        /// Called each frame.
        /// </summary>
        public override void OnUpdate()
        {
            if (!IsActive())
            {
                return;
            }

            // Scrolling runs first, then pruning and refilling, so new labels are placed against
            // the current position.
            UpdateScroll();

            UpdateContent();

            // Done when the content top is more than the laid-out height above the screen top, so
            // its last label has scrolled off.
            if (_credits.Y < (-_yMax))
            {
                if (_actionCallback != null)
                {
                    _actionCallback(ApplicationActionResult.Success);
                    _actionCallback = null;
                }
                Unload();
            }

            // Logs progress about once per second of Time.deltaTime.
            dt += Time.deltaTime;
            if (dt > 1)
            {
                Debug.Log("Credits at: " + _credits.Y + " / " + _yMax);
                dt = 0;
            }
        }

        private float dt = 0;

        /// <summary>
        /// Reports Canceled to a waiting callback, then unloads.
        /// </summary>
        public void Cancel()
        {
            if (_actionCallback != null)
            {
                _actionCallback(ApplicationActionResult.Canceled);
                _actionCallback = null;
            }
            Unload();
        }

        private void Unload()
        {
            // While BookView blocks, the view stays active: the end check in OnUpdate repeats on
            // later frames, but a blocked Cancel is not repeated here.
            if (_active && !Application.BookView.IsBlocking())
            {
                Clear();
                Hide();
                UpdateStates();
                _active = false;
            }
        }

        private void Clear()
        {
            if (_xml != null)
            {
                _xml.Close();
            }
            if (_stream != null)
            {
                _stream.Close();
            }
            // Layout counters are reset so the next run lays out from the top; _scrollPosition is
            // reset in Show instead.
            _y = 0;
            _pos = 0;
            _lasty = 0;
            _isInGoup = false;
        }

        private void UpdateStates()
        {
            if (this._changeStates)
            {
                Application.SetApplicationState(ApplicationState.MainMenu);
            }
        }

        private void UpdateScroll()
        {
            if (_scroll)
            {
                // Content moves up by ScrollSpeed per second of GUI time; at 60 and a 0.016 s
                // frame that is 0.96 per frame, which the float keeps although Y is whole.
                _scrollPosition -= Application.GuiSystem.DeltaTime * _settings.ScrollSpeed;
                _credits.Y = (int)_scrollPosition;
            }
        }

        public bool IsActive()
        {
            // Active needs both the flag and a background attached to a parent, which Show sets
            // and Init leaves unset.
            return _background != null && _background.Parent != null && _active;
        }

        /// <summary>
        /// Shows the credits.
        /// </summary>
        public void Show(bool changeStates = true)
        {
            _active = true;
            _scroll = false;
            _changeStates = changeStates;
            _background.Parent = Application.GuiSystem.Screen;
            // Content starts 10 below the screen bottom and is not scrolled until the XML is
            // loaded.
            _scrollPosition = Application.GuiSystem.Screen.Height + 10;
            _credits.Y = (int)_scrollPosition;
            // Escape and Back cancel, and MainAction gets a handler that does nothing; all are
            // registered at priority 50.
            Application.InputManager.RegisterAction(InputAction.EscapeAction, OnInputActionActivated, 50);
            Application.InputManager.RegisterAction(InputAction.BackAction, OnInputActionActivated, 50);
            Application.InputManager.RegisterAction(InputAction.MainAction, OnMainActionHandler, 50);
            // SelectAction also cancels, but only when shown without state changes, as the
            // callback form does.
            if (!_changeStates)
            {
                Application.InputManager.RegisterAction(InputAction.SelectAction, OnInputActionActivated, 50);
            }
            if (Application.ApplicationState == ApplicationState.Credits)
            {
                // The GUI camera's AudioListener is enabled only when the application is in the
                // Credits state.
                Application.GuiSystem.GuiCamera.GetComponent<AudioListener>().enabled = true;
            }
            _background.Show(false);
            _active = true;
        }

        public void Show(ApplicationActionCompleteCallback actionCallback)
        {
            // The callback form changes no application state on exit, and the callback receives
            // the result instead.
            _actionCallback = actionCallback;
            Show(false);
        }

        public void Hide()
        {
            _active = false;
            _scroll = false;
            Application.InputManager.UnRegisterAction(InputAction.MainAction, OnMainActionHandler, 50);
            Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnInputActionActivated, 50);
            Application.InputManager.UnRegisterAction(InputAction.BackAction, OnInputActionActivated, 50);
            // SelectAction is unregistered under the same condition Show used, which relies on
            // _changeStates not changing in between.
            if (!_changeStates)
            {
                Application.InputManager.UnRegisterAction(InputAction.SelectAction, OnInputActionActivated, 50);
            }
            // Starts the fade-out; its end destroys the labels.
            _background.Hide(false);
        }


        /// <summary>
        /// Creates a centred label as a child of the content, named after its text, and returns the
        /// y just below it.
        /// </summary>
        private int CreateFunctionLabel(int y, string function)
        {
            var credit = Application.GuiElementFactory.Create<Label>(string.Format("Credits/{0}", function), _credits);
            credit.HAnchor = Container.HorizontalAlignment.Center;
            credit.HOrigin = Container.HorizontalAlignment.Center;
            credit.VAnchor = Container.VerticalAlignment.Top;
            credit.VOrigin = Container.VerticalAlignment.Top;
            credit.Text = function;
            credit.ZDepth = _background.ZDepth - 1;
            credit.FontName = _settings.FunctionFontName;
            credit.FontSize = _settings.FunctionFontSize;
            credit.Y = y;
            y += credit.Height;
            return y;
        }

        private int CreateTitleLabel(int y, string title)
        {
            var credit = Application.GuiElementFactory.Create<Label>(string.Format("Credits/{0}", title), _credits);
            credit.HAnchor = Container.HorizontalAlignment.Center;
            credit.HOrigin = Container.HorizontalAlignment.Center;
            credit.VAnchor = Container.VerticalAlignment.Top;
            credit.VOrigin = Container.VerticalAlignment.Top;
            credit.ZDepth = _background.ZDepth - 1;
            credit.Text = title;
            credit.FontName = _settings.TitleFontName;
            credit.FontSize = _settings.TitleFontSize;
            credit.Y = y;
            return y + credit.Height;
        }

        private int CreateNameLabel(int y, string name, string parent = null, GalsaNia.UnityPlugins.Game.GUI.Container.HorizontalAlignment hAlign = GalsaNia.UnityPlugins.Game.GUI.Container.HorizontalAlignment.Center)
        {
            // A null name creates nothing and leaves y unchanged.
            if (name != null)
            {
                var credit = Application.GuiElementFactory.Create<Label>(string.Format("Credits/{0}", name), _credits);
                credit.HAnchor = hAlign;
                credit.HOrigin = hAlign;
                credit.VAnchor = Container.VerticalAlignment.Top;
                credit.VOrigin = Container.VerticalAlignment.Top;
                credit.ZDepth = _background.ZDepth - 1;
                credit.Text = name;
                // Group names use the group font, all other names the plain name font.
                if (parent == "group")
                {
                    credit.FontName = _settings.GroupNameFontName;
                    credit.FontSize = _settings.GroupNameFontSize;
                }
                else
                {
                    credit.FontName = _settings.NameFontName;
                    credit.FontSize = _settings.NameFontSize;
                }
                credit.Y = y;
                y += credit.Height;
            }
            return y;
        }

        /// <summary>
        /// Takes MainAction while the credits show and reports true without acting on it.
        /// </summary>
        private bool OnMainActionHandler(InputAction action, InputManager.InputState state, bool handled)
        {
            return true;
        }

        /// <summary>
        /// Escape, Back and, in the callback form, Select cancel the credits if they are active.
        /// </summary>
        private bool OnInputActionActivated(InputAction action, InputManager.InputState state, bool handled)
        {
            if (IsActive())
            {
                Cancel();
            }
            return true;
        }


    }
}
