/*
 * Finds game assets for the current episode, chapter and language. It looks first in an episode
 * asset bundle loaded from disk, then in Unity's built-in Resources. Language changes from the
 * config go through SetLanguage into the text data and a per-chapter speech bundle. SetChapter
 * swaps the episode bundle only when the episode changes, and it always reloads speech. GetSpeech
 * loads speech clips asynchronously by adding a request to _requests, and OnUpdate polls and drops
 * each request once it reports done. Assets passed to UnloadResource are released a few per frame
 * within the application's frame load budget, and the whole queue is flushed on a scene change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.StateChart.Engine;

using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(Config))]
    public class ResourceManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Both the episode and the chapter feed the speech bundle path. SetChapter compares
        /// _episode to decide whether the episode bundle must be reloaded.
        /// </summary>
        private string _episode;
        private string _chapter;

        private string _textLang;
        private string _speechLang;
        /// <summary>
        /// The language whose font.data bundle is loaded. EnsureFontData reloads only when the
        /// requested language differs from this one.
        /// </summary>
        private string _fontLang;

        private AssetBundle _fontResources = null;
        private FontOverride _fontOverride = null;

        private AssetBundle _episodeResources;
        private AssetBundle _speechResources;
        private TextData _textData;
        /// <summary>
        /// Maps a speech leaf id to alternative clip names read from the speech bundle's overrides
        /// asset, and GetSpeech picks one of them at random.
        /// </summary>
        private Dictionary<string, string[]> _speechAlternatives = new Dictionary<string, string[]>();
        private IAnimationResourceProvider _animationResourceProvider;

        /// <summary>
        /// Assets waiting to be released, either by OnUpdate under the per-frame time budget or all
        /// at once by OnSceneChange.
        /// </summary>
        private Queue<UnityEngine.Object> _unloads;
        /// <summary>
        /// Pending asynchronous loads. A request is dropped from the set on the frame its Update
        /// returns true.
        /// </summary>
        private HashSet<LoadRequest> _requests;

        private AsyncOperation _cleanupOp;
        private int _cleanupFrameCnt;
        /// <summary>
        /// Counts frames outside loading toward a forced garbage collection.
        /// </summary>
        private int _gcFrameCnt;

        public bool HasAnimationResourceProvider
        {
            get
            {
                return _animationResourceProvider != null;
            }
        }

        public ResourceManager(AbstractGameApplication application) : base(application)
        {
        }

        /// <summary>
        /// The text data and the unload and request collections must exist before SetLanguage runs,
        /// because SetLanguage reaches _textData and LoadSpeachData. No chapter has been set yet,
        /// so _episode and _chapter are still null when the speech path is built here.
        /// </summary>
        public override void Init()
        {
            _textData = new TextData(this);

            _unloads = new Queue<UnityEngine.Object>();
            _requests = new HashSet<LoadRequest>();

            _textData.InitLangsTable(Application.Config.Values.TextLangs);

            SetLanguage(Application.Config.Data.SpeachLang, Application.Config.Data.TextLang);

            base.Init();
        }

        /// <summary>
        /// While a controller is in use, GetSpeech looks for a clip name with an underscore and the
        /// GetResourceOverride suffix appended. For example, a leaf "intro" becomes "intro_xbox"
        /// when that clip exists in the speech bundle.
        /// </summary>
        public virtual bool HasResourceOverride()
        {
            return Application.InputManager.IsController();
        }

        public virtual string GetResourceOverride()
        {
            if (Application.InputManager.IsController())
            {
                return "xbox";
            }

            return "";
        }

        public void SetAnimationResourceProvider(IAnimationResourceProvider provider)
        {
            _animationResourceProvider = provider;
        }

        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            SetLanguage(newConfig.SpeachLang, newConfig.TextLang);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // RemoveWhere calls Update on every pending request each frame and removes those that
            // return true.
            _requests.RemoveWhere((req) => req.Update());

            if (_cleanupOp != null)
            {
                _cleanupFrameCnt++;

                if (_cleanupOp.isDone)
                {
                    _cleanupFrameCnt = 0;
                    _cleanupOp = null;
                }
            }

            if (_unloads.Count > 0)
            {
                int unloadedCnt = 0;

                System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                timer.Start();

                // The time check runs before each dequeue, so a single slow unload can run past
                // FrameLoadDuration. With a zero budget nothing is unloaded this frame, and
                // leftovers stay queued for later frames.
                while (timer.ElapsedMilliseconds < Application.FrameLoadDuration && _unloads.Count > 0)
                {
                    Resources.UnloadAsset(_unloads.Dequeue());
                    unloadedCnt++;
                }

                timer.Stop();
            }

            // The counter must exceed 60, so GC.Collect fires on the 61st qualifying frame.
            // Loading frames neither count nor reset the counter.
            if (Application.ForceGarbageCollector && Application.ApplicationState != ApplicationState.Loading
                && !Application.SceneManager.IsLoading)
            {
                _gcFrameCnt++;
                if (_gcFrameCnt > 60)
                {
                    GC.Collect();
                    _gcFrameCnt = 0;
                }
            }
        }

        /// <summary>
        /// Releases every queued asset with no time budget before the base scene-change handling
        /// runs.
        /// </summary>
        public override void OnSceneChange(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
        {
            //clean up unload queue
            while (_unloads.Count > 0)
            {
                Resources.UnloadAsset(_unloads.Dequeue());
            }

            base.OnSceneChange(request);
        }

        /// <summary>
        /// The episode is compared before _episode is overwritten, so the episode bundle reloads
        /// only when the episode changes. The speech bundle reloads on every call because its path
        /// also depends on the chapter, and LoadSpeachData reads the fields assigned just before
        /// it.
        /// </summary>
        public void SetChapter(string episode, string chapter)
        {
            if (_episode != episode)
            {
                LoadEpisodeData(episode);
            }

            _episode = episode;
            _chapter = chapter;

            LoadSpeachData();

            if (_animationResourceProvider != null)
            {
                _animationResourceProvider.SetEpisode(episode);
            }

            _textData.SetChapter(episode, chapter);
        }

        /// <summary>
        /// Removes the old bundle from ReferenceCounter and unloads it together with its loaded
        /// objects before trying the new one. If the new file is missing, _episodeResources stays
        /// null and GetResource falls back to Resources alone.
        /// </summary>
        private void LoadEpisodeData(string episode)
        {
            if (_episodeResources != null)
            {
                ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), _episodeResources.name);

                _episodeResources.Unload(true);
                _episodeResources = null;
            }

            var bundlePath = PathUtil.GetEpisodeResourcesFile(episode);
            if (File.Exists(bundlePath))
            {
                _episodeResources = AssetBundle.CreateFromFile(bundlePath);
                if (_episodeResources != null)
                {
                    _episodeResources.name = bundlePath;
                }
            }
        }

        /// <summary>
        /// When text is switched off, text follows the speech language; for example, speech "de"
        /// with text OFF_VALUE sets both to "de". Each part reloads only when its language differs
        /// from the current one.
        /// </summary>
        public void SetLanguage(string speechLang, string textLang)
        {
            if (textLang == Config.OFF_VALUE)
            {
                textLang = speechLang;
            }

            if (_speechLang != speechLang)
            {
                SetSpeechLanguage(speechLang);
            }

            if (_textLang != textLang)
            {
                SetTextLanguage(textLang);
            }
        }

        private void SetTextLanguage(string lang)
        {
            _textLang = lang;
            _textData.SetLanguage(lang);
        }

        private void SetSpeechLanguage(string lang)
        {
            _speechLang = lang;

            LoadSpeachData();
        }

        /// <summary>
        /// Null is ignored. The asset is not released now but queued for OnUpdate.
        /// </summary>
        public void UnloadResource(UnityEngine.Object resource)
        {
            if (resource != null)
            {
                _unloads.Enqueue(resource);
            }
        }

        /// <summary>
        /// Called lazily from GetFont. If the language has a font.data bundle, that bundle replaces
        /// the previous one and its main asset becomes the font override. If it has none, the
        /// previous bundle is unloaded and the override cleared, so fonts come from the GUI
        /// settings.
        /// </summary>
        private void EnsureFontData(string fontLang)
        {
            if (_fontLang != fontLang)
            {
                _fontLang = fontLang;
                var fontPath = PathUtil.CombinePath(PathUtil.GetLangBasePath(fontLang), "font.data");
                if (File.Exists(fontPath))
                {
                    if (_fontResources != null)
                    {
                        _fontResources.Unload(true);
                    }

                    _fontResources = AssetBundle.CreateFromFile(fontPath);
                    if (_fontResources != null)
                    {
                        _fontResources.name = fontPath;
                        _fontOverride = _fontResources.mainAsset as FontOverride;
                    }
                }
                else if (_fontResources != null)
                {
                    _fontResources.Unload(true);
                    _fontOverride = null;
                }
            }
        }

        /// <summary>
        /// The previous speech bundle and its alternatives are discarded first. The overrides asset
        /// is XML with overrides/override elements, each carrying a fileId attribute and file
        /// children. XmlResolver is null, so no external resources are resolved. A fileId that
        /// appears twice makes Dictionary.Add throw.
        /// </summary>
        private void LoadSpeachData()
        {
            if (_speechResources != null)
            {
                _speechResources.Unload(true);
                _speechAlternatives.Clear();
            }

            if (CanLoad())
            {
                var speechPath = PathUtil.GetLangChapterSpeechPath(_episode, _chapter, _speechLang) + ".data";
                if (File.Exists(speechPath))
                {
                    _speechResources = AssetBundle.CreateFromFile(speechPath);
                    if (_speechResources != null) _speechResources.name = speechPath;

                    if (_speechResources != null && _speechResources.Contains("overrides"))
                    {
                        var overridesText = _speechResources.Load("overrides") as UnityEngine.TextAsset;
                        if (overridesText != null)
                        {
                            var doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(overridesText.text);

                            foreach (XmlElement overrideElement in doc.SelectNodes("overrides/override"))
                            {
                                var fileId = overrideElement.GetAttribute("fileId");
                                List<string> files = new List<string>();
                                foreach (XmlElement fileElement in overrideElement.SelectNodes("file"))
                                {
                                    files.Add(fileElement.InnerText);
                                }

                                _speechAlternatives.Add(fileId, files.ToArray());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same OFF_VALUE fallback as SetLanguage but reads the config directly. A font
        /// from the language's override bundle wins; otherwise the name is resolved through the
        /// given GUI settings.
        /// </summary>
        public GuiFont GetFont(string name, GlobalGuiSettings settings)
        {
            string lang = Application.Config.Data.TextLang != Config.OFF_VALUE ? Application.Config.Data.TextLang : Application.Config.Data.SpeachLang;

            EnsureFontData(lang);

            if (_fontOverride != null)
            {
                var f = _fontOverride.GetFont(name);
                if (f != null)
                {
                    return f;
                }
            }

            return settings.GetFont(name);
        }

        /// <summary>
        /// Without text data, the key comes back prefixed with "[LOC] ".
        /// </summary>
        public string GetLocalizedString(string key)
        {
            if (_textData != null)
            {
                return _textData.LocalizeString(key);
            }

            return "[LOC] " + key;
        }

        public string[] GetLocalizedStrings(params string[] starts)
        {
            return _textData.LocalizeStrings(starts);
        }

        public string GetLocalizedChapterName(string chapter)
        {
            return GetLocalizedString(string.Format("menu_savegame_{0}", chapter));
        }

        public string GetLocalizedString(GalsaNia.Game.Core.Assets.TextAsset text)
        {
            return _textData.LocalizeAsset(text);
        }

        /// <summary>
        /// Tries three paths in order. For chapter "c1", id "key" and visual state "open" these are
        /// inventory/c1/key#open, then inventory/c1/key, then inventory/default. A null asset goes
        /// straight to the default.
        /// </summary>
        public Texture2D GetInventoryIcon(ItemAsset asset)
        {
            Texture2D icon = null;

            if (asset != null)
            {
                var visualState = asset.GetVisualState();

                icon = GetResource<Texture2D>(string.Format("inventory/{0}/{1}#{2}", _chapter, asset.Id, visualState));

                if (icon == null)
                {
                    icon = GetResource<Texture2D>(string.Format("inventory/{0}/{1}", _chapter, asset.Id));
                }
            }

            if (icon == null)
            {
                icon = GetResource<Texture2D>(string.Format("inventory/default"));
            }

            return icon;
        }

        public Texture2D GetGuiTexture(string id)
        {
            return GetResource<Texture2D>(string.Format("Textures/Gui/{0}", id));
        }

        internal AudioClip GetMusic(string id)
        {
            return GetResource<AudioClip>(string.Format("Music/{0}", id));
        }

        /// <summary>
        /// Looks in the episode bundle first and then in Unity's Resources, so an episode asset
        /// hides a built-in one with the same name and type.
        /// </summary>
        public UnityEngine.Object GetResource(string name, Type type)
        {
            UnityEngine.Object resource = null;

            if (resource == null && _episodeResources != null)
            {
                resource = _episodeResources.Load(name, type);
            }

            if (resource == null)
            {
                resource = Resources.Load(name, type);
            }

            return resource;
        }

        public T GetResource<T>(string name) where T : UnityEngine.Object
        {
            return GetResource(name, typeof(T)) as T;
        }

        /// <summary>
        /// When there is no speech bundle or LoadAsync returns null, this calls onComplete
        /// synchronously with a null clip and returns false. Otherwise it returns true and hands
        /// the callback to a SpeechLoadRequest that OnUpdate polls. That request is keyed by the
        /// original leafId even if an alternative or suffixed file is loaded.
        /// </summary>
        public bool GetSpeech(string leafId, Action<string, AudioClip> onComplete)
        {
            if (_speechResources == null)
            {
                onComplete(leafId, null);
                return false;
            }

            string speechFile = leafId;

            if (_speechAlternatives.ContainsKey(leafId))
            {
                // The int overload of Random.Range excludes its upper bound, so with three
                // alternatives the index is 0, 1 or 2.
                speechFile = _speechAlternatives[leafId][UnityEngine.Random.Range(0,_speechAlternatives[leafId].Length)];
            }

            if (HasResourceOverride())
            {
                if (_speechResources.Contains(speechFile + "_" + GetResourceOverride()))
                {
                    speechFile = speechFile + "_" + GetResourceOverride();   
                }
            }

            var asyncOp = _speechResources.LoadAsync(speechFile, typeof(AudioClip));
            if (asyncOp != null)
            {
                asyncOp.priority = 100;
                _requests.Add(new SpeechLoadRequest(leafId, asyncOp, onComplete));
            }
            else
            {
                onComplete(leafId, null);
                return false;
            }

            return true;
        }

        internal GameObject GetPrefab(string id)
        {
            return GetResource<GameObject>(string.Format("prefabs/{0}", id));
        }

        /// <summary>
        /// An atlas needs both the texture Textures/Gui/{id} and a text asset Textures/Gui/{id}.txa
        /// whose bytes describe it. If either is missing the result is null.
        /// </summary>
        internal ImageAtlas GetImageAtlas(string id)
        {
            Texture2D texture = GetGuiTexture(id);
            UnityEngine.TextAsset descriptionTxt = GetResource<UnityEngine.TextAsset>(string.Format("Textures/Gui/{0}.txa", id));

            if (texture != null && descriptionTxt != null)
            {
                return new ImageAtlas(texture, descriptionTxt.bytes);
            }

            return null;
        }

        internal virtual Texture GetInputIcon(string id)
        {
            return GetGuiTexture(string.Format("Input/{0}", id));
        }

        internal virtual ImageAtlas GetInputAtlas()
        {
            return GetImageAtlas("Input/input_default");
        }

        /// <summary>
        /// The enum member name is lowercased and passed through the virtual overload, so a
        /// subclass that redirects icon paths also redirects these lookups.
        /// </summary>
        internal Texture GetInputIcon(InputAction inputAction)
        {
            return GetInputIcon(Enum.GetName(typeof(InputAction), inputAction).ToLower());
        }

        internal void ClearAnimations()
        {
            if (_animationResourceProvider != null)
            {
                _animationResourceProvider.UnloadAll();
            }
        }

        /// <summary>
        /// Both animation loaders return null or false when no provider has been set or when
        /// CanLoad refuses.
        /// </summary>
        internal AnimationClip LoadAnimation(string animationName, AutoAnimationResourceInfo info)
        {
            if (_animationResourceProvider != null && CanLoad())
            {
                return _animationResourceProvider.LoadAnimation(animationName, info);
            }

            return null;
        }

        public bool LoadAnimationAsync(string animationName, AutoAnimationResourceInfo info, Action<AnimationClip> onLoaded)
        {
            if (_animationResourceProvider != null && CanLoad())
            {
                return _animationResourceProvider.LoadAnimationAsync(animationName, info, onLoaded);
            }

            return false;
        }

        /// <summary>
        /// Subclasses can override this to block speech and animation loading; this version always
        /// allows it.
        /// </summary>
        public virtual bool CanLoad()
        {
            return true;
        }
    }
}
