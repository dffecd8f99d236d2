/*
 * Adapts the settings component to the Wii U. Choices come from a language manifest instead of
 * folder scans, with no resolutions, a single quality level and controller input only. Settings
 * start from defaults based on the manifest, are overwritten from the storage manager when it
 * holds a config, and are saved back to storage rather than to an XML file.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    [RequireApplicationComponent( typeof( WiiUStorageManager ) )]
    public class WiiUConfig : Config
    {
        WiiUGameApplication _application;

        LangUtil _langs;

        public WiiUConfig( WiiUGameApplication application )
            : base( application )
        {
            _application = application;
        }

        public override void Init()
        {
            // _langs must exist before LoadValues and GetDefaultValues run, because both read it.
            _langs = new LangUtil( PathUtil.CombinePath( new string[] { PathUtil.GetLangBasePath(), "manifest.xml" } ) );
            Values = LoadValues();
            Data = GetDefaultValues();
            // Unlike the base Init, nothing is validated against Values and no aspect ratio is
            // computed; GetCurrentAspectRatio is fixed instead.
            if( _application.Storage.HasConfig )
            {
                _application.Storage.FillConfigData( Data );
            }
            _oldData = Data.Clone();
            SetInitialized();
        }

        protected override ConfigValues LoadValues()
        {
            string[] speech = _langs.GetAllSpeech();
            string[] text = _langs.GetAllText();
            UnityEngine.Resolution[] res = new UnityEngine.Resolution[0];
            QualityManager.QualityLevel[] qualities = new QualityManager.QualityLevel[] { QualityManager.QualityLevel.High };
            return new ConfigValues( speech, text, res, qualities, new Config.InputType[] { Config.InputType.Controller } );
        }

        protected override ConfigData GetDefaultValues()
        {
            ConfigData data = new ConfigData();
            data.MusicVolume = 0.8f;
            data.EffectVolume = 0.8f;
            data.SpeachVolume = 0.8f;
            var systemLang = UnityEngine.Application.systemLanguage;
            // The system language is passed to the manifest lookup as its integer enum value.
            data.SpeachLang = _langs.GetSpeechDefault( (int)systemLang, "en" );
            data.TextLang = _langs.GetTextDefault( (int)systemLang, "en" );
            data.Input = Config.InputType.Controller;
            data.Quality = QualityManager.QualityLevel.High;
            return data;
        }

        protected override void SaveConfig()
        {
            _application.Storage.SaveConfig( Data );
        }

        public override string GetCurrentAspectRatio()
        {
            return AspectRatio.asp_16_9;
        }

        public override bool SupportsFullScreenChange
        {
            get { return false; }
        }
    }
}
