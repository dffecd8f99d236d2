/*
 * Holds the game's user settings. At Init it gathers the allowed choices into Values (language
 * folders filtered by episode, screen resolutions, quality levels and input types), then loads
 * Data from config.xml in the user path or builds defaults. It then forces any setting that is not
 * allowed back into range and caches the nearest named aspect ratio. Data is the live, editable
 * copy and _oldData the last applied snapshot: ApplyChanges saves Data, raises ConfigChanged with
 * both and takes a new snapshot, while RevertChanges copies the snapshot back.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Xml;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.Game.Core.Util;
using System.Globalization;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// The language lists read episode data from Application.ChapterLoader while Init runs.
    /// </summary>
    [RequireApplicationComponent(typeof(ChapterLoader))]
    public class Config : AbstractApplicationComponent
    {
        /// <summary>
        /// Extra entry appended to the text-language list; when TextLang holds it, GetCultureInfo
        /// uses the speech language instead.
        /// </summary>
        public static string OFF_VALUE = "off";

        public delegate void ConfigChangedEventHandler( ConfigData oldConfig, ConfigData newConfig );

        /// <summary>
        /// Lower bounds used by GetResolutions, and a mode must meet both: 1280x720 stays in the
        /// list, while 1024x600 is dropped.
        /// </summary>
        private const int MIN_RESOLUTION_WIDTH = 1024;
        private const int MIN_RESOLUTION_HEIGHT = 720;

        public enum InputType
        {
            Classic,
            Controller,
            Touch,
            /// <summary>
            /// Mouse, MouseKeyboard and Keyboard share Classic's value, so they compare equal to
            /// Classic and never count as separate choices.
            /// </summary>
            Mouse = Classic,
            MouseKeyboard = Classic,
            Keyboard = Classic,
        }

        /// <summary>
        /// Maps the distance between the screen ratio and a named ratio to that ratio's name;
        /// because the map is sorted by key, its first entry is the nearest ratio.
        /// </summary>
        private SortedDictionary<float, string> _ratios = new SortedDictionary<float, string>();
        /// <summary>
        /// Snapshot of the last loaded or applied settings; it is passed as the old config to
        /// ConfigChanged and restored by RevertChanges.
        /// </summary>
        protected ConfigData _oldData = null;

        public EventUtil<ConfigChangedEventHandler> ConfigChanged = new EventUtil<ConfigChangedEventHandler>();

        public ConfigValues Values { get; protected set; }
        public ConfigData Data { get; protected set; }

        public Config(AbstractGameApplication application)
            : base(application)
        {
        }

        /// <summary>
        /// Order matters: ValidateData checks Data against Values, so Values is loaded first.
        /// UpdateRatios must also run before GetCurrentAspectRatio, whose First() throws on an
        /// empty map.
        /// </summary>
        public override void Init()
        {
            Values = LoadValues();
            Data = LoadConfig();
            ValidateData();
            UpdateRatios();
            base.Init();
        }

        public override void OnSceneChanged(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
        {
            SetComponentBehaviours(this);            
        }

        public override void OnScreenResolutionChanged(UnityEngine.Resolution oldResotion, UnityEngine.Resolution newResolution)
        {
            base.OnScreenResolutionChanged(oldResotion, newResolution);
            // The window size changed, so the nearest aspect ratio is worked out again.
            UpdateRatios();
        }

        /// <summary>
        /// Input and quality fall back to the first allowed entry, the two languages fall back to
        /// "en", and resolution falls back to the last listed mode, which is also applied to the
        /// screen. Any change is saved with ApplyChanges(false), so no ConfigChanged event fires
        /// but the snapshot is refreshed.
        /// </summary>
        protected void ValidateData()
        {
            bool save = false;
            if (!Values.InputTypes.Contains(Data.Input))
            {
                Data.Input = Values.InputTypes[0];
                save = true;
            }
            if (!Values.QualityLevels.Contains(Data.Quality))
            {
                Data.Quality = Values.QualityLevels[0];
                save = true;
            }
            if (!Values.SpeechLangs.Contains(Data.SpeachLang))
            {
                Data.SpeachLang = "en";
                save = true;
            }
            if (!Values.TextLangs.Contains(Data.TextLang))
            {
                Data.TextLang = "en";
                save = true;
            }
            // Skipped when at most one mode passed the size filter, so a single-entry or empty
            // list never overrides the stored resolution.
            if (Values.Resolutions.Length > 1 && !Values.Resolutions.Contains(Data.Resolution))
            {
                Data.Resolution = Values.Resolutions.Last();
                this.Application.SetResolution(Data.Resolution);
                save = true;
            }
            if (save)
            {
                ApplyChanges(false);
            }
        }       

        /// <summary>
        /// Saves first, then hands listeners the previous snapshot and the current Data, and only
        /// then takes a new snapshot; taking it earlier would give handlers identical old and new
        /// configs. Pass false to persist without raising the event.
        /// </summary>
        public virtual void ApplyChanges( bool raise = true )
        {
            SaveConfig();
            if( raise )
            {
                RaiseConfigChanged(_oldData, Data);
            }
            // A clone rather than the same reference, so later edits to Data leave the snapshot
            // unchanged.
            _oldData = Data.Clone();
        }

        /// <summary>
        /// Assigns a copy of the snapshot, so changes made after a revert leave _oldData as it was
        /// until the next ApplyChanges.
        /// </summary>
        public virtual void RevertChanges()
        {
            Data = _oldData.Clone();
        }

        public virtual string GetCurrentAspectRatio() {
            // The first entry of the distance-sorted map is the closest named ratio.
            return _ratios.First().Value;
        }

        protected void UpdateRatios()
        {
            _ratios.Clear();
            // Example: 1920x1080 gives 1.78, so the distances are 0.18, 0, 0.45 and 0.53 and 16_9
            // is first; 1280x1024 gives 1.25 and selects 5_4.
            float ratio = (float)Math.Round((double)UnityEngine.Screen.width / (double)UnityEngine.Screen.height, 2);
            // Add rejects a key that is already present, so two ratios at exactly the same float
            // distance would make this throw.
            _ratios.Add(UnityEngine.Mathf.Abs(ratio - 1.6f), AspectRatio.asp_16_10);
            _ratios.Add(UnityEngine.Mathf.Abs(ratio - 1.78f), AspectRatio.asp_16_9);
            _ratios.Add(UnityEngine.Mathf.Abs(ratio - 1.33f), AspectRatio.asp_4_3);
            _ratios.Add(UnityEngine.Mathf.Abs(ratio - 1.25f), AspectRatio.asp_5_4);
        }

        public CultureInfo GetCultureInfo()
        {
            // Text language wins unless it is "off". Only "de" maps to German formatting, and
            // every other code yields en-US.
            string lang = Data.TextLang != OFF_VALUE ? Data.TextLang : Data.SpeachLang;
            switch( lang )
            {
                case "de":
                    return new CultureInfo("de-DE");
                default:
                    return new CultureInfo("en-US");
            }
        }

        protected void RaiseConfigChanged( ConfigData oldConfig, ConfigData newConfig )
        {
            // The arguments go in ConfigChangedEventHandler's order: old config, then new.
            ConfigChanged.Invoke( new object[] { oldConfig, newConfig } );
        }

        /// <summary>
        /// The same four names UpdateRatios chooses from, always in this fixed order whatever the
        /// screen.
        /// </summary>
        public static IEnumerable<string> AspectRatios
        {
            get
            {
                yield return AspectRatio.asp_16_10;
                yield return AspectRatio.asp_16_9;
                yield return AspectRatio.asp_4_3;
                yield return AspectRatio.asp_5_4;
            }
        }

        public virtual bool SupportsFullScreenChange
        {
            get { return true; }
        }

        /// <summary>
        /// Keeps only the language folders that at least one episode offers as speech; with no
        /// episodes loaded, the folder list is returned unfiltered.
        /// </summary>
        protected virtual string[] GetAvailableSpeechLangs()
        {
            List<string> langs = GetAvailableCommonLangs();
            EpisodeInfo[] episodes = Application.ChapterLoader.Episodes;
            if( episodes.Length > 0 )
            {
                langs.RemoveAll( (lang) =>
                {
                    return !Array.Exists( episodes, (ep) => ep.HasSpeechLang( lang ) );
                } );
            }
            return langs.ToArray();
        }

        protected virtual string[] GetAvailableTextLangs()
        {
            List<string> langs = GetAvailableCommonLangs();
            EpisodeInfo[] episodes = Application.ChapterLoader.Episodes;
            if( episodes.Length > 0 )
            {
                langs.RemoveAll( (lang) =>
                {
                    return !Array.Exists( episodes, (episode) =>episode.HasTextLang( lang ) );
                } );
            }
            // Appended after filtering, so "off" is offered even when no language folder exists.
            langs.Add( OFF_VALUE );
            return langs.ToArray();
        }

        /// <summary>
        /// Each subfolder name of the language base path is taken as a language code; a missing
        /// base folder yields an empty list.
        /// </summary>
        protected virtual List<string> GetAvailableCommonLangs()
        {
            List<string> langs = new List<string>();
            DirectoryInfo dir = new DirectoryInfo( PathUtil.GetLangBasePath() );
            if( dir.Exists )
            {
                DirectoryInfo[] dirs = dir.GetDirectories();
                foreach( DirectoryInfo info in dirs )
                {
                    langs.Add( info.Name );
                }
            }
            return langs;
        }

        public bool IsEpisodeAvailable(string name)
        {
            // In the editor every episode counts as present; in a build it depends on the episode
            // folder existing.
            if (UnityEngine.Application.isEditor)
            {
                return true;
            }
            else
            {
                string path = PathUtil.GetEpisodePath(name);
                return Directory.Exists(path);
            }
        }

        public bool IsUnlocked( string id )
        {
            return Data.Unlocks.Contains( id );
        }

        /// <summary>
        /// A new id is saved at once and becomes part of the snapshot without raising
        /// ConfigChanged. Any other unapplied edits in Data are written too and become the new
        /// baseline. An id already present is ignored.
        /// </summary>
        public virtual void UnlockEpisode( string episodeId )
        {
            if( !Data.Unlocks.Contains( episodeId ) )
            {
                Data.Unlocks.Add( episodeId );
                _oldData = Data.Clone();
                SaveConfig();
            }
        }

        protected virtual UnityEngine.Resolution[] GetResolutions()
        {
            return UnityEngine.Screen.resolutions.Where(
                (resolution) =>
            {
                return resolution.width >= MIN_RESOLUTION_WIDTH && resolution.height >= MIN_RESOLUTION_HEIGHT; 
            } ).ToArray(); 
        }

        protected virtual QualityManager.QualityLevel[] GetQualitylevels()
        {
            return Application.QualityManager.QualityLevels;
        }

        /// <summary>
        /// Classic is always offered, so ValidateData's fallback to entry zero has a value.
        /// Controller is added only when Unity reports at least one joystick name.
        /// </summary>
        private InputType[] GetInputTypes()
        {
            List<InputType> inputs = new List<InputType>();
            inputs.Add( InputType.Classic);
            if( UnityEngine.Input.GetJoystickNames().Length > 0 )
            {
                inputs.Add( InputType.Controller );
            }
            return inputs.ToArray();
        }

        protected virtual ConfigValues LoadValues()
        {
            return new ConfigValues( GetAvailableSpeechLangs(), GetAvailableTextLangs(), GetResolutions(), GetQualitylevels(), GetInputTypes() );
        }

        /// <summary>
        /// The XML holds no screen or quality entries, so after a load Fullscreen, Resolution and
        /// Quality come from the running state. When the load fails, Data and _oldData get two
        /// separate default instances, so edits to one do not touch the other.
        /// </summary>
        protected virtual ConfigData LoadConfig()
        {
            ConfigData config = null;
            if( TryDeserializeConfig( Path.Combine( PathUtil.GetUserPath(), "config.xml" ), ref config ) )
            {
                config.Fullscreen = UnityEngine.Screen.fullScreen;
                config.Resolution = FindCurrentResolution();
                config.Quality = Application.QualityManager.GetCurrentQualityLevel();
                _oldData = config.Clone();
                return config;
            }
            _oldData = GetDefaultValues();
            return GetDefaultValues();
        }

        protected virtual void SaveConfig()
        {
            string path = PathUtil.GetUserPath();

            // Creates the user folder on first save; each save then overwrites the whole file from
            // Data.ToXml.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(path, "config.xml");
            XmlDocument doc = Data.ToXml();
            doc.Save(path);
        }

        /// <summary>
        /// Returns false and leaves result as it was when the file is missing. Any exception while
        /// reading or parsing is logged and also returns false, so LoadConfig falls back to
        /// defaults.
        /// </summary>
        private bool TryDeserializeConfig( string path, ref ConfigData result )
        {
            bool ret = false;
            XmlReader reader = null;
            StreamReader sr = null;
            try
            {
                if( File.Exists( path ) )
                {
                    sr = new StreamReader( path, System.Text.Encoding.UTF8 );
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the document does not fetch external resources while
                    // loading.
                    doc.XmlResolver = null;
                    doc.Load( path );
                    result = new ConfigData();
                    result.FromXml( doc );
                    ret = true;
                }
            }
            catch( Exception e )
            {
                UnityEngine.Debug.Log( "error loading config." );
                UnityEngine.Debug.LogException( e );
            }
            finally
            {
                if( sr != null ) sr.Close();
                if( reader != null )
                    reader.Close();
            }
            return ret;
        }

        /// <summary>
        /// Size and fullscreen come from the current window and the languages from the system
        /// language; all three volumes start at 0.8.
        /// </summary>
        protected virtual ConfigData GetDefaultValues()
        {
            return new ConfigData()
            {
                Resolution = FindCurrentResolution(),
                Fullscreen = UnityEngine.Screen.fullScreen,
                MusicVolume = 0.8f,
                EffectVolume = 0.8f,
                SpeachVolume = 0.8f,
                SpeachLang = GetSystemLang(),
                TextLang = GetSystemLang(),
                Quality = QualityManager.QualityLevel.High,
                Input = InputType.Classic
            };
        }

        private UnityEngine.Resolution FindCurrentResolution()
        {
            // Takes the window's width and height together with the refresh rate of
            // Screen.currentResolution.
            UnityEngine.Resolution current = UnityEngine.Screen.currentResolution;

            return new UnityEngine.Resolution()
            {
                width = UnityEngine.Screen.width,
                height = UnityEngine.Screen.height,
                refreshRate = current.refreshRate
            };
        }

        protected virtual string GetSystemLang()
        {
            // Six system languages map to two-letter codes; every other language becomes "en".
            switch (UnityEngine.Application.systemLanguage)
            { 
                case UnityEngine.SystemLanguage.French:
                    return "fr";
                case UnityEngine.SystemLanguage.Italian:
                    return "it";
                case UnityEngine.SystemLanguage.German:
                    return "de";
                case UnityEngine.SystemLanguage.Spanish:
                    return "es";
                case UnityEngine.SystemLanguage.Russian:
                    return "ru";
                case UnityEngine.SystemLanguage.Polish:
                    return "pl";
            }
            return "en";
        }
        /// <summary>
        /// The fixed set of choices built once at Init, which ValidateData checks Data against.
        /// </summary>
        public class ConfigValues
        {
            public readonly UnityEngine.Resolution[] Resolutions;
            public readonly QualityManager.QualityLevel[] QualityLevels;
            public readonly string[] SpeechLangs;
            public readonly string[] TextLangs;
            public readonly InputType[] InputTypes;

            public ConfigValues( string[] speachLangs, string[] textLangs, UnityEngine.Resolution[] resolutions, QualityManager.QualityLevel[] qualityLevels, InputType[] inputTypes )
            {
                this.Resolutions = resolutions;
                this.QualityLevels = qualityLevels;
                this.SpeechLangs = speachLangs;
                this.TextLangs = textLangs;
                this.InputTypes = inputTypes;
            }
        }

        /// <summary>
        /// The editable settings record. Clone copies both hash sets, so a snapshot and the live
        /// copy never share their unlock or persistence sets.
        /// </summary>
        public class ConfigData
        {
            public UnityEngine.Resolution Resolution { get; set; }
            public QualityManager.QualityLevel Quality { get; set; }
            public bool Fullscreen { get; set; }

            public float MusicVolume { get; set; }
            public float EffectVolume { get; set; }
            public float SpeachVolume { get; set; }
            public string SpeachLang { get; set; }
            public string TextLang { get; set; }
            public InputType Input { get; set; }
            public HashSet<string> Unlocks { get; set; }
            public HashSet<string> Persistence { get; set; }

            public ConfigData()
            {
                Unlocks = new HashSet<string>();
                Persistence = new HashSet<string>();
            }

            public void FromXml( XmlDocument doc )
            {
                var helper = new XmlHelper( doc.SelectSingleNode( "config" ) as XmlElement );
                helper.GetChildNode( "screen" );
                MusicVolume = helper.GetChildNode( "volume/music" ).GetValue<float>();
                EffectVolume = helper.GetChildNode( "volume/effect" ).GetValue<float>();
                SpeachVolume = helper.GetChildNode( "volume/speech" ).GetValue<float>();

                SpeachLang = helper.GetChildNode( "lang/speech" ).GetValue();
                TextLang = helper.GetChildNode( "lang/text" ).GetValue();

                Input = helper.GetChildNode("input").GetValue<InputType>();

                Unlocks.Clear();
                var unlockNodes = helper.GetChildNodes( "unlocks/unlock" );
                foreach( var node in unlockNodes )
                {
                    Unlocks.Add( node.GetValue() );
                }
                Persistence.Clear();
                var persistenceNodes = helper.GetChildNodes( "persistence/flag" );
                foreach( var node in persistenceNodes )
                {
                    Persistence.Add( node.GetValue() );
                }
            }

            /// <summary>
            /// Builds one config root with volume, lang and input children, plus one unlock or flag
            /// element per set entry in the order the HashSet enumerates them.
            /// </summary>
            public XmlDocument ToXml()
            {
                var doc = new XmlDocument();
                var configElement = doc.CreateElement( "config" );
                doc.AppendChild( configElement );
                var helper = new XmlHelper( configElement );

                var volumeNode = helper.GetOrCreateChildNode( "volume" );
                volumeNode.GetOrCreateChildNode( "music" ).SetValue( MusicVolume );
                volumeNode.GetOrCreateChildNode( "effect" ).SetValue( EffectVolume );
                volumeNode.GetOrCreateChildNode( "speech" ).SetValue( SpeachVolume );

                var langNode = helper.GetOrCreateChildNode("lang");
                langNode.GetOrCreateChildNode( "speech" ).SetValue( SpeachLang );
                langNode.GetOrCreateChildNode( "text" ).SetValue( TextLang );

                helper.GetOrCreateChildNode( "input" ).SetValue( Input );

                var unlockNode = helper.GetOrCreateChildNode( "unlocks" );
                foreach( var unlock in Unlocks )
                {
                    unlockNode.CreateChildNode( "unlock" ).SetValue( unlock );
                }

                var persistenceNode = helper.GetOrCreateChildNode( "persistence" );
                foreach( var flag in Persistence )
                {
                    persistenceNode.CreateChildNode( "flag" ).SetValue( flag );
                }

                return doc;
            }

            public ConfigData Clone()
            {
                return new ConfigData()
                {
                    Resolution = Resolution,
                    Quality = Quality,
                    Fullscreen = Fullscreen,
                    MusicVolume = MusicVolume,
                    EffectVolume = EffectVolume,
                    SpeachVolume = SpeachVolume,
                    SpeachLang = SpeachLang,
                    TextLang = TextLang,
                    Input = Input,
                    Unlocks = new HashSet<string>( Unlocks ),
                    Persistence = new HashSet<string>( Persistence )
                };
            }
        }

        public static class AspectRatio
        {
            public const string asp_16_10 = "16_10";
            public const string asp_16_9 = "16_9";
            public const string asp_4_3 = "4_3";
            public const string asp_5_4 = "5_4";
        }
    }
}
