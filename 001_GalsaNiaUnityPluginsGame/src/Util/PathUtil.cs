/*
 * Builds the game's file system paths from the application's data, episode and user folders.
 * Initialize must be called with the application before any getter is used. The getters that read
 * the data, episode or user folder throw an explicit exception when it has not been called. Pieces
 * are joined with CombinePath, which uses the platform separator and drops empty pieces. Chapter
 * paths follow episode folder/category/chapter, and language paths insert the language, as in
 * episode/lang/<lang>/<category>/<chapter>.
 */
using System;
using System.IO;


namespace GalsaNia.UnityPlugins.Game.Util {
    public class PathUtil {
        /// <summary>
        /// Shared by every static method and set only by Initialize.
        /// </summary>
        private static AbstractGameApplication _application;

        public static void Initialize(AbstractGameApplication application) {
            _application = application;
        }

        /// <summary>
        /// Null or empty tokens are dropped, so CombinePath("data", "", "lang") gives "data/lang"
        /// on a forward-slash platform, and no tokens at all give "". Path.Combine discards
        /// everything before a rooted token.
        /// </summary>
        public static string CombinePath(params string[] tokens) {
            string combined = "";

            foreach (string token in tokens) {
                if (!String.IsNullOrEmpty(token)) {
                    combined = Path.Combine(combined, token);
                }
            }

            return combined;
        }

        public static string GetDataPath() {
            if (_application == null)
                throw new System.Exception("PathUtil not initalized!");

            return _application.GetDataPath();
        }

        public static string GetEpisodePath(string episode) {
            if (_application == null)
                throw new System.Exception("PathUtil not initalized!");

            return _application.GetEpisodeDataPath(episode);
        }

        public static string GetDeluxeContentPath()
        {
            if (_application == null)
                throw new System.Exception("PathUtil not initalized!");

            // The ".." is kept literally and points at a BonusContent folder beside the data
            // folder; the path is not normalized.
            return CombinePath(_application.GetDataPath(), "..", "BonusContent");
        }

        /// <summary>
        /// Example: episode folder E gives E/Resources/resources.data.
        /// </summary>
        public static string GetEpisodeResourcesFile(string episode) {
            return CombinePath(GetEpisodePath(episode), "Resources", "resources.data");
        }

        public static string GetUserPath() {
            if (_application == null) {
                throw new System.Exception("PathUtil not initialized");
            }

            return _application.GetUserPath();
        }

        public static string GetSavegameFolder() {
            return CombinePath(GetUserPath(), "savegames");
        }

        public static string GetUserPaymentPath() {
            return CombinePath(GetUserPath(), ".pm");
        }

        public static string GetLogicChapterPath(string episode, string chapter) {
            return CombinePath(GetEpisodePath(episode), "logic", chapter);
        }

        public static string GetDataChapterPath(string episode, string chapter) {
            // In the editor an empty string is returned instead of a chapter data folder.
            if(UnityEngine.Application.isEditor) return "";
            return CombinePath(GetEpisodePath(episode), "Data", chapter);
        }

        public static string GetSceneChapterPath(string episode, string chapter) {
            return CombinePath(GetEpisodePath(episode), "Scenes", chapter);
        }

        /// <summary>
        /// The parameterless overloads read the current episode and chapter from the application,
        /// so Initialize must have run before they are called.
        /// </summary>
        public static string GetChapterVideoPath() {
            return GetChapterVideoPath(_application.GetCurrentEpisodeName(), _application.GetCurrentChapterName());
        }

        public static string GetChapterAnimationPath(string episode, string chapter) {
            return CombinePath(GetEpisodePath(episode), "Animations", chapter);
        }

        public static string GetChapterVideoPath(string episode, string chapter) {
            // A missing episode or chapter name falls back to "common", so (null, null) gives the
            // common episode's video/common folder.
            if (String.IsNullOrEmpty(episode)) { episode = "common"; }
            if (String.IsNullOrEmpty(chapter)) { chapter = "common"; }

            return CombinePath(GetEpisodePath(episode), "video", chapter);
        }

        public static string GetChapterVideoAudioPath() {
            return GetChapterVideoAudioPath(_application.GetCurrentEpisodeName(), _application.GetCurrentChapterName());
        }

        public static string GetChapterVideoAudioPath(string episode, string chapter) {
            // Uses the configured speech language for the audio.
            return GetChapterVideoAudioPath(episode, chapter, _application.Config.Data.SpeachLang);
        }

        public static string GetChapterVideoAudioPath(string episode, string chapter, string lang) {
            if (String.IsNullOrEmpty(episode)) { episode = "common"; }
            if (String.IsNullOrEmpty(chapter)) { chapter = "common"; }

            return CombinePath(GetEpisodePath(episode), "lang", lang, "video", chapter);
        }

        /// <summary>
        /// This language root sits directly under the data folder, apart from the per-episode lang
        /// folders.
        /// </summary>
        public static string GetLangBasePath() {
            return CombinePath(GetDataPath(), "lang");
        }

        public static string GetLangBasePath(string lang) {
            return CombinePath(GetLangBasePath(), lang);
        }

        public static string GetEpisodeLangPath(string episode) {
            return CombinePath(GetEpisodePath(episode), "lang");
        }

        public static string GetLangChapterSpeechPath(string episode, string chapter, string lang) {
            return CombinePath(GetEpisodeLangPath(episode), lang, "speech", chapter);
        }

        public static string GetLangChapterAssetPath(string episode, string chapter, string lang) {
            return CombinePath(GetEpisodeLangPath(episode), lang, "assets", chapter);
        }

        public static string GetLangChapterTextPath(string episode, string chapter) {
            // Text uses the configured text language unless it equals Config.OFF_VALUE, in which
            // case the speech language is used instead.
            return GetLangChapterTextPath(episode, chapter,
                _application.Config.Data.TextLang != ApplicationComponents.Config.OFF_VALUE
                ? _application.Config.Data.TextLang : _application.Config.Data.SpeachLang);
        }

        public static string GetLangChapterTextPath(string episode, string chapter, string lang) {
            return CombinePath(GetEpisodeLangPath(episode), lang, "text", chapter);
        }
       
    }
}
