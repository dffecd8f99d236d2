/*
 * Builds a two-page settings screen of option spinners that mirror the saved configuration and
 * write it back when Apply is pressed. Init stores the config and the arrow image atlas before the
 * pages are built. The left page gets the resolution, quality and input rows only when more than
 * one choice exists, and the fullscreen row only when the config supports changing it. The right
 * page always gets the volume, text language and Apply controls, and a speech language row only
 * when several languages exist. Each Show selects the saved values and then adds or removes arrow
 * buttons to match the saved input type.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using static GalsaNia.UnityPlugins.Game.GUI.Utilities;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.View.Properties;

using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.View.Menu.Common
{
    public class SettingsMenuView : AbstractSubBookView
    {
        /// <summary>
        /// Spinner width used in keyboard mode, where the previous and next arrow buttons are
        /// aligned to its left and right edges.
        /// </summary>
        private const int SPINNER_WIDTH = 220;
        private Label _titleLeft;
        private Label _resolutionsLabel;
        private Label _qualitiesLabel;
        private Label _fullscreenLabel;
        private Label _inputLabel;
        private Label _speechvolumeLabel;
        private Label _sfxvolumeLabel;
        private Label _musicvolumeLabel;
        private Label _speechlangLabel;
        private Label _textlangLabel;
        
        /// <summary>
        /// The resolution, quality, fullscreen, input and speech language spinners stay null when
        /// their row is not built, so every later use of them is guarded by a null check.
        /// </summary>
        private OptionSpinner<Resolution> _resolutions;
        private OptionSpinner<QualityLevel> _qualities;
        private OptionSpinner<bool> _fullscreen;
        private OptionSpinner<Config.InputType> _inputs;
        private OptionSpinner<float> _speechvolume;
        private OptionSpinner<float> _sfxvolume;
        private OptionSpinner<float> _musicvolume;
        private OptionSpinner<string> _speechlang;
        private OptionSpinner<string> _textlang;

        private LabelButton _apply;
        private Config _config;
        private ImageAtlas _arrows;
        /// <summary>
        /// State names looked up in the _arrows atlas for the left and right arrow buttons; they
        /// are only assigned when the atlas was found.
        /// </summary>
        private string[] _arrowLeftStates = { "arrow_left_n", "arrow_left_s" };
        private string[] _arrowRightStates = { "arrow_right_n", "arrow_right_s" };
        
        public SettingsMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            : base(guiElementFactory, owner)
        {
        }
        
        public override void Init()
        {
            OnNextClickedHandler<float>(this, null);

            // The page builders dereference _config and UpdateSpinner reads _arrows, so both are
            // assigned before base.Init().
            _config = Owner.Application.Config;
            _arrows = Owner.Application.ResourceManager.GetImageAtlas("Common/menu_settings");
            
            base.Init();
        }

        protected override void InitPageLeft(Page page)
        {
            _titleLeft = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/Title", page);
            _titleLeft.Color = Owner.Book.Settings.LabelTextColor;
            _titleLeft.HighColor = Owner.Book.Settings.LabelTextColor;
            
            // A row is built only when the player has more than one choice. With a single
            // resolution, neither the label nor the spinner is created and _resolutions stays
            // null.
            if (_config.Values.Resolutions.Length > 1)
            {
                _resolutionsLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/ResolutionsLabel", page);
                _resolutionsLabel.Color = Owner.Book.Settings.LabelTextColor;
                _resolutionsLabel.HighColor = Owner.Book.Settings.LabelTextColor;
                InitResolutions(page);
            }

            if (_config.Values.QualityLevels.Length > 1)
            {
                _qualitiesLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/QualitiesLabel", page);
                _qualitiesLabel.Color = Owner.Book.Settings.LabelTextColor;
                _qualitiesLabel.HighColor = Owner.Book.Settings.LabelTextColor;
                InitQualities(page);
            }

            // The fullscreen row depends on a config capability rather than on a list length,
            // because it always has exactly two fixed options.
            if (_config.SupportsFullScreenChange)
            {
                _fullscreenLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/FullscreenLabel", page);
                _fullscreenLabel.Color = Owner.Book.Settings.LabelTextColor;
                _fullscreenLabel.HighColor = Owner.Book.Settings.LabelTextColor;
                InitFullscreen(page);
            }

            if (_config.Values.InputTypes.Length > 1)
            {
                _inputLabel =
                    GuiElementFactory.CreatePropertyBound<Label>(PageLeft.Name + "/InputsLabel", PageLeft);
                _inputLabel.Color = Owner.Book.Settings.LabelTextColor;
                _inputLabel.HighColor = Owner.Book.Settings.LabelTextColor;
                InitInputs(page);
            }

            base.InitPageLeft(page);
        }

        private void InitInputs(Page page)
        {
            _inputs = GuiElementFactory.CreatePropertyBound<OptionSpinner<Config.InputType>>(page.Name + "/Inputs",
                                                                                    page);
            // Each enum member yields a key of settings_input_ plus its lowercased name, with the
            // plain enum name as the second argument, and the member itself as the value.
            foreach (Config.InputType type in _config.Values.InputTypes)
            {
                _inputs.AddOption(
                    new OptionSpinner<Config.InputType>.Option(
                        string.Format("settings_input_{0}", Enum.GetName(typeof(Config.InputType), type).ToLower()),
                        string.Format("{0}", Enum.GetName(typeof(Config.InputType), type)), type));
            }
            InitDefaults(_inputs);
        }

        private void InitFullscreen(Page page)
        {
            _fullscreen = GuiElementFactory.CreatePropertyBound<OptionSpinner<bool>>(page.Name + "/Fullscreen", page);
            // Two fixed options are added, true first and then false.
            _fullscreen.AddOption(new OptionSpinner<bool>.Option("settings_active", null, true));
            _fullscreen.AddOption(new OptionSpinner<bool>.Option("settings_inactive", null, false));
            InitDefaults(_fullscreen);
        }

        protected override void InitPageRight(Page page)
        {
            // The spinners are built before the labels. InitSpeechLangs must run before the
            // _speechlang check below, because the speech language label is created only when that
            // spinner exists.
            InitSpeechVolume(page);
            InitSfxVolume(page);
            InitMusicVolume(page);
            InitSpeechLangs(page);
            InitTextLangs(page);
            InitApply(page);
            _speechvolumeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/SpeechVolumeLabel", page);
            _speechvolumeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _speechvolumeLabel.HighColor = Owner.Book.Settings.LabelTextColor;
            _sfxvolumeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/SfxVolumeLabel", page);
            _sfxvolumeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _sfxvolumeLabel.HighColor = Owner.Book.Settings.LabelTextColor;
            _musicvolumeLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/MusicVolumeLabel", page);
            _musicvolumeLabel.Color = Owner.Book.Settings.LabelTextColor;
            _musicvolumeLabel.HighColor = Owner.Book.Settings.LabelTextColor;
            if(_speechlang != null)
            {
	            _speechlangLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/SpeechLangsLabel", page);
	            _speechlangLabel.Color = Owner.Book.Settings.LabelTextColor;
	            _speechlangLabel.HighColor = Owner.Book.Settings.LabelTextColor;
            }
            _textlangLabel = GuiElementFactory.CreatePropertyBound<Label>(page.Name + "/TextLangsLabel", page);
            _textlangLabel.Color = Owner.Book.Settings.LabelTextColor;
            _textlangLabel.HighColor = Owner.Book.Settings.LabelTextColor;
        }

        public override void Show()
        {
            // Selections are reset to the saved values first, which drops any changes left
            // unapplied on an earlier visit. Only then are the arrow buttons matched to the saved
            // input type.
            ResetToConfigValue();
            UpdateAllSpinners();

            // With a controller, focus goes to the quality spinner, or to the speech volume
            // spinner when no quality row exists. The speech volume spinner is always created.
            if (Owner.Application.InputManager.IsController())
            {
                if (_qualities != null)
                {
                    Owner.Book.PickDrawable(_qualities);
                }
                else
                {
                    Owner.Book.PickDrawable(_speechvolume);
                }
            }

            base.Show();
        }

        private void UpdateAllSpinners()
        {
            if(_resolutions != null)
            {
                UpdateSpinner(_resolutions);
            }

            if (_qualities != null)
            {
                UpdateSpinner(_qualities);
            }

            if (_fullscreen != null)
            {
                UpdateSpinner(_fullscreen);
            }

            if (_inputs != null)
            {
                UpdateSpinner(_inputs);
            }

            // The three volume spinners and the text language spinner are always created in
            // InitPageRight, so they need no null check.
            UpdateSpinner(_speechvolume);
            UpdateSpinner(_sfxvolume);
            UpdateSpinner(_musicvolume);
            if (_speechlang != null)
            {
                UpdateSpinner(_speechlang);
            }
            UpdateSpinner(_textlang);
        }

        private void InitResolutions(Page page)
        {
            _resolutions = GuiElementFactory.CreatePropertyBound<OptionSpinner<Resolution>>(page.Name + "/Resolutions",
                                                                                            page);
            foreach (Resolution resolution in _config.Values.Resolutions)
            {
                // Options carry no key, only a width by height text; for example, a 1280 by 720
                // resolution shows as "1280 x 720". The format has two placeholders, so only width
                // and height appear.
                _resolutions.AddOption(new OptionSpinner<Resolution>.Option(null, string.Format("{0} x {1}",
                    resolution.width, resolution.height, resolution.refreshRate), resolution));
            }
            InitDefaults(_resolutions);
        }

        private void InitQualities(Page page)
        {
            _qualities = GuiElementFactory.CreatePropertyBound<OptionSpinner<QualityLevel>>(page.Name + "/Qualities", page);
            foreach (QualityLevel level in _config.Values.QualityLevels)
            {
                // The key is settings_quality_ plus the lowercased enum name, and the second
                // argument is the enum name itself.
                _qualities.AddOption(
                    new OptionSpinner<QualityLevel>.Option(
	                    string.Format("settings_quality_{0}", Enum.GetName(typeof(QualityLevel), level).ToLower()),
	                    string.Format("{0}", Enum.GetName(typeof(QualityLevel), level)), level));
            }
            InitDefaults(_qualities);
        }

        private void InitSpeechVolume(Page page)
        {
            _speechvolume = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/SpeechVolume", page);
            // Each volume spinner gets six options: 0 under the settings_off key and
            // Config.OFF_VALUE, followed by 20% to 100% in steps of 20.
            _speechvolume.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0));
            for(int index = 1; index <= 5; index ++)
            {
                // For example, index 3 yields the text "60%" and the value 0.2f * 3. Saved volumes
                // are selected against these values in ResetToConfigValue.
                _speechvolume.AddOption(new OptionSpinner<float>.Option(null, string.Format("{0}%", 20 * index), 0.2f * index));
            }
            InitDefaults(_speechvolume);
        }

        private void InitSfxVolume(Page page)
        {
            _sfxvolume = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/SfxVolume", page);
            _sfxvolume.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0));
            for (int index = 1; index <= 5; index++)
            {
                _sfxvolume.AddOption(new OptionSpinner<float>.Option(null, string.Format("{0}%", 20 * index),
                                                                     0.2f * index));
            }
            InitDefaults(_sfxvolume);
        }

        private void InitMusicVolume(Page page)
        {
            _musicvolume = GuiElementFactory.CreatePropertyBound<OptionSpinner<float>>(page.Name + "/MusicVolume", page);
            _musicvolume.AddOption(new OptionSpinner<float>.Option("settings_off", Config.OFF_VALUE, 0));
            for (int index = 1; index <= 5; index++)
            {
                _musicvolume.AddOption(new OptionSpinner<float>.Option(null, string.Format("{0}%", 20 * index),
                                                                       0.2f * index));
            }
            InitDefaults(_musicvolume);
        }

        private void InitSpeechLangs(Page page)
        {
            // With one speech language or none, no spinner is built and _speechlang stays null.
            // Apply then leaves the saved speech language untouched.
            if (_config.Values.SpeechLangs.Length > 1)
            {
                _speechlang =
                    GuiElementFactory.CreatePropertyBound<OptionSpinner<string>>(page.Name + "/SpeechLangs", page);
                foreach (string lang in _config.Values.SpeechLangs)
                {
                    // A language string xx gets the key lang_xx; the text is null and the value is
                    // the string itself.
                    _speechlang.AddOption(new OptionSpinner<string>.Option(string.Format("lang_{0}", lang), null, lang));
                }
                InitDefaults(_speechlang);
            }
        }

        private void InitTextLangs(Page page)
        {
            // Unlike speech languages, the text language spinner is built even when only one
            // language is listed.
            _textlang = GuiElementFactory.CreatePropertyBound<OptionSpinner<string>>(page.Name + "/TextLangs",
                                                                                                 page);
            foreach (string lang in _config.Values.TextLangs)
            {
                _textlang.AddOption(new OptionSpinner<string>.Option(string.Format("lang_{0}", lang), null, lang));
            }
            InitDefaults(_textlang);
        }

        private void InitApply(Page page)
        {
            _apply = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Apply", page);
            _apply.Colors = Owner.Book.Settings.TextColors;
            // Only this handler commits the spinner selections to the config; leaving the view any
            // other way keeps the saved values.
            _apply.OnClicked += OnApplyClickedHandler;
        }

        /// <summary>
        /// Selects, by value, the option matching each saved config field in every spinner that
        /// exists. Skipped rows are left alone.
        /// </summary>
        private void ResetToConfigValue()
        {
            if(_resolutions != null)
            {
                _resolutions.SelectOption(_config.Data.Resolution);
            }
            
            if (_qualities != null)
            {
                _qualities.SelectOption(_config.Data.Quality);
            }

            if (_fullscreen != null)
            {
                _fullscreen.SelectOption(_config.Data.Fullscreen);
            }

            if (_inputs != null)
            {
                _inputs.SelectOption(_config.Data.Input);
            }

            _speechvolume.SelectOption(_config.Data.SpeachVolume);
            _sfxvolume.SelectOption(_config.Data.EffectVolume);
            _musicvolume.SelectOption(_config.Data.MusicVolume);
            if (_speechlang != null)
            {
                _speechlang.SelectOption(_config.Data.SpeachLang);
            }

            _textlang.SelectOption(_config.Data.TextLang);    
        }
        
        /// <summary>
        /// Applies the shared font, colours and menu layer. Clicking the spinner body itself
        /// advances to the next option. This is called once per spinner right after its options are
        /// added, so the handler is subscribed once.
        /// </summary>
        private void InitDefaults<T>(OptionSpinner<T> spinner)
        {
            spinner.FontName = "book";
            spinner.FontSize = 20;
            spinner.Colors = Owner.Book.Settings.TextColors;
            spinner.OnClicked += OnNextClickedHandler<T>;
            spinner.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu);

            // The arrows are added or removed here according to the saved input type at build
            // time; Show repeats this on every visit.
            UpdateSpinner(spinner);
        }

        /// <summary>
        /// The mode follows the saved _config.Data.Input, not the input spinner's current
        /// selection, so a new input choice affects the arrows only after Apply and the next Show.
        /// Input types other than Keyboard and Controller leave the buttons unchanged.
        /// </summary>
        private void UpdateSpinner<T>(OptionSpinner<T> spinner)
        {
            if (_config.Data.Input == Config.InputType.Keyboard)
            {
                // The null checks stop repeated calls from creating a second pair of arrow
                // buttons.
                if (spinner.Previous == null)
                {
                    Button prev = GuiElementFactory.Create<Button>(spinner.Name + "/Prev", spinner);
                    // If the atlas was not found, the button is created without arrow images or
                    // the 13 by 25 size.
                    if (_arrows != null)
                    {
                        prev.ImageAtlas = _arrows;
                        prev.StateNames = _arrowLeftStates;
                        prev.Width = 13;
                        prev.Height = 25;
                    }
                    Align.CenterLeft(prev);
                    prev.OnClicked += OnPrevClickedHandler<T>;
                    spinner.SetPrevButton(prev);
                }

                if (spinner.Next == null)
                {
                    Button next = GuiElementFactory.Create<Button>(spinner.Name + "/Next", spinner);
                    if (_arrows != null)
                    {
                        next.ImageAtlas = _arrows;
                        next.StateNames = _arrowRightStates;
                        next.Width = 13;
                        next.Height = 25;
                    }
                    Align.CenterRight(next);
                    next.OnClicked += OnNextClickedHandler<T>;
                    spinner.SetNextButton(next);
                }

                spinner.Width = SPINNER_WIDTH;
            }
            else if (_config.Data.Input == Config.InputType.Controller)
            {
                // In controller mode, the handlers are detached before each arrow button is
                // destroyed.
                if (spinner.Previous != null)
                {
                    spinner.Previous.OnClicked -= OnPrevClickedHandler<T>;
                    GuiElementFactory.Destroy(spinner.Previous, false);
                }
                if (spinner.Next != null)
                {
                    spinner.Next.OnClicked -= OnNextClickedHandler<T>;
                    GuiElementFactory.Destroy(spinner.Next, false);
                }
                // The references are cleared so that a later switch back to keyboard input
                // recreates the buttons.
                spinner.SetNextButton(null);
                spinner.SetPrevButton(null);
            }
        }

        private void OnPrevClickedHandler<T>(object sender, EventArgs args)
        {
            // The handler acts only when the sender is a Button whose parent is a spinner of the
            // same T; any other sender is ignored.
            if (sender is Button && (sender as Button).Parent is OptionSpinner<T>)
            {
                ((sender as Button).Parent as OptionSpinner<T>).SelectPrevOption();
            }
        }
        
        private void OnNextClickedHandler<T>(object sender, EventArgs args)
        {
            // Both checks run independently: the first covers clicks on the spinner body from
            // InitDefaults, and the second covers clicks on its next arrow button.
            if (sender is OptionSpinner<T>)
            {
                (sender as OptionSpinner<T>).SelectNextOption();
            }
            
            if (sender is Button && (sender as Button).Parent is OptionSpinner<T>)
            {
                ((sender as Button).Parent as OptionSpinner<T>).SelectNextOption();
            }
        }

        private void OnApplyClickedHandler(object sender, EventArgs args)
        {
            // Rows that were not built are skipped, so their config fields keep their previous
            // values.
            if (_resolutions != null)
            {
                _config.Data.Resolution = _resolutions.GetOptionValue();
            }

            if (_qualities != null)
            {
                _config.Data.Quality = _qualities.GetOptionValue();
            }
            
            if (_fullscreen != null)
            {
                _config.Data.Fullscreen = _fullscreen.GetOptionValue();
            }

            if (_inputs != null)
            {
                _config.Data.Input = _inputs.GetOptionValue();
            }

            _config.Data.SpeachVolume = _speechvolume.GetOptionValue();
            _config.Data.EffectVolume = _sfxvolume.GetOptionValue();
            _config.Data.MusicVolume = _musicvolume.GetOptionValue();
            if (_speechlang != null)
            {
                _config.Data.SpeachLang = _speechlang.GetOptionValue();
            }
            _config.Data.TextLang = _textlang.GetOptionValue();
           
            // All fields are written to Data before ApplyChanges, and the menu then returns to the
            // previous view.
            _config.ApplyChanges(true);

            Owner.Back();
        }
    }
}
