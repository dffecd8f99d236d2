/*
 * Sets up the iOS configuration: a frame rate of 60, a global maximum shader LOD of 300, English
 * and German text and speech, no selectable resolutions, Low quality only, and touch input.
 * Settings are never persisted, because LoadConfig returns the defaults and SaveConfig does
 * nothing. Init must set Values before Data, because GetDefaultValues takes the first text and
 * speech language from Values.
 */
using UnityEngine;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS
{
    public class IosConfig : Config
    {
        public IosConfig(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            UnityEngine.Application.targetFrameRate = 60;

            Debug.Log("Setting global maximum shader LOD");
            Shader.globalMaximumLOD = 300;

            Values = LoadValues();
            Data = GetDefaultValues();
            // Keeps a separate copy of the starting data alongside Data.
            _oldData = Data.Clone();

            SetInitialized();
        }

        protected override ConfigValues LoadValues()
        {
            string[] text = new string[] { "en", "de" };
            string[] speech = new string[] { "en", "de" };
            // An empty resolution list leaves no resolution to choose on this platform.
            Resolution[] resolutions = new Resolution[0];
            QualityManager.QualityLevel[] qualities = new QualityManager.QualityLevel[] { QualityManager.QualityLevel.Low };

            return new ConfigValues(text, speech, resolutions, qualities, new InputType[] { InputType.Touch });
        }
        protected override ConfigData LoadConfig()
        {
            return GetDefaultValues();
        }
        protected override void SaveConfig()
        {
        }

        /// <summary>
        /// Reports a fixed aspect ratio whatever the real screen is.
        /// </summary>
        public override string GetCurrentAspectRatio()
        {
            return "4_3";
        }

        public override bool SupportsFullScreenChange
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// First() throws if Values has no languages, so Values must be loaded before this is
        /// called.
        /// </summary>
        protected override ConfigData GetDefaultValues()
        {
            return new ConfigData()
            {
                MusicVolume = 1.0f,
                EffectVolume = 1.0f,
                SpeachVolume = 1.0f,
                SpeachLang = Values.SpeechLangs.First(),
                TextLang = Values.TextLangs.First(),
                Input = InputType.Touch,
                Quality = QualityManager.QualityLevel.Low,
            };
        }
    }

}
