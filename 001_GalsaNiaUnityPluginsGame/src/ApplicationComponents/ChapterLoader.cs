/*
 * Finds the episodes in the data directory at startup. It then loads one chapter of an episode as
 * a coroutine: it builds file-based asset loaders for the chapter and for its shared "common"
 * folder, wires a Lua-backed data binding into the statechart pool, reads the statecharts and
 * every asset pool, and records which animations and visual states the sequences need preloaded.
 * Asset bundles for episodes and for chapters are read from .data files into two separate lists,
 * with the work spread over frames by a time budget. LoadedEpisode and LoadedChapter hold the
 * current state. Switching chapter first unloads the old chapter's pools and bundles, and loading
 * only goes on after PrepareEpisode has set _prepared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Application;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.Game.Core.Scripting.Lua;
using GalsaNia.Game.Core.Util;
using GalsaNia.StateChart.Engine;
using GalsaNia.StateChart.Engine.LuaDataBinding;
using GalsaNia.UnityPlugins.Game.Sequence;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;
using DateTime = System.DateTime;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class ChapterLoader : AbstractApplicationComponent
    {
        /// <summary>
        /// Filled by LoadEpisodeBundles and emptied by UnloadEpisode, which unloads with true, or
        /// by UnloadOpenedBundles, which unloads with false.
        /// </summary>
        private List<AssetBundle> loadedEpisodeBundles;
        private List<AssetBundle> loadedChapterBundles;
        /// <summary>
        /// Restarted and stopped around pool loading in CreatePools; LoadBundles keeps its own
        /// local timer for its frame budget.
        /// </summary>
        private Stopwatch _frameTimer = new Stopwatch();
        /// <summary>
        /// LoadChapterAsync clears this before calling PrepareEpisode and stops if it is still
        /// false afterwards, so a preparation step signals failure by leaving it unset.
        /// </summary>
        protected bool _prepared;

        /// <summary>
        /// Set once by LoadEpisodesInfo during Init; it becomes an empty array when the data
        /// directory does not exist.
        /// </summary>
        public EpisodeInfo[] Episodes { get; protected set; }
        // last loaded episode & chapter
        public ChapterLoaderResult LoadedChapter { get; protected set; }
        public EpisodeInfo LoadedEpisode { get; protected set; }

        public ChapterLoader(AbstractGameApplication application)
            : base(application)
        {
            // Both lists exist from construction, so the unload methods can run before anything
            // has been loaded.
            loadedEpisodeBundles = new List<AssetBundle>();
            loadedChapterBundles = new List<AssetBundle>();
        }

        public override void Init()
        {
            // The episode list is built before the base Init runs.
            LoadEpisodesInfo();
            base.Init();
        }

        protected virtual void LoadEpisodesInfo()
        {
            Debug.Log("checking episodes ...");
            var episodes = new List<EpisodeInfo>();
            var dataPath = new DirectoryInfo(PathUtil.GetDataPath());
            if (dataPath.Exists)
            {
                // Only subdirectories whose names start with "episode_" count, and the directory
                // name itself becomes the episode id.
                foreach (var episodeDir in dataPath.GetDirectories("episode_*"))
                {
                    Debug.Log("found episode " + episodeDir.Name);
                    var episode = ParseEpisode(episodeDir.Name);
                    // The base ParseEpisode always returns an object, but this check lets an
                    // override drop a directory by returning null.
                    if (episode != null)
                    {
                        Debug.Log("parsed episode: " + episodeDir.Name);
                        episodes.Add(episode);
                    }
                }
            }
            Episodes = episodes.ToArray();
        }
        
        protected virtual EpisodeInfo ParseEpisode(string episodeId)
        {
            var episode = InstantiateEpisodeInfo(episodeId);
            var infoFilePath = Path.Combine(PathUtil.GetEpisodePath(episodeId), "episode.xml");
            // Without episode.xml the episode keeps only its id, but its status and languages are
            // still updated below.
            if (File.Exists(infoFilePath))
            {
                using (var file = File.OpenRead(infoFilePath))
                {
                    var doc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.Load(file);
                    episode.FromXml(doc);
                    file.Close();
                }
            }
            episode.UpdateStatus(Application);
            episode.UpdateLanguages(Application);
            return episode;
        }

        protected virtual EpisodeInfo InstantiateEpisodeInfo(string episodeId)
        {
            return new EpisodeInfo(episodeId);
        }

        public EpisodeInfo GetEpisodeInfo(string name)
        {
            // Array.Find returns the first episode with a matching id, or null when there is none;
            // in that case LoadChapterAsync sets LoadedEpisode to null.
            return Array.Find(Episodes, episode=>episode.Id == name);
        }

        /// <summary>
        /// The order is: show the busy view, swap LoadedEpisode, wait a second, prepare, then
        /// unload the old episode and chapter if needed and build the new chapter. The busy view is
        /// shown here but never hidden in this method. Requesting the chapter that is already
        /// loaded in the same episode passes the preparation step and then does nothing more.
        /// </summary>
        public virtual IEnumerator LoadChapterAsync(string episode, string chapter)
        {
            Application.BusyView.Show(BusyView.Cause.LoadingChapter);

            // The previous episode is kept because LoadedEpisode is overwritten right away, and
            // the unload decisions below compare against it.
            var oldEpisode = LoadedEpisode;
            LoadedEpisode = GetEpisodeInfo(episode);
            // Without this reset, a true value left over from an earlier load would let this load
            // continue after a failed preparation.
            _prepared = false;
            // wait for fadeout
            yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));
            yield return Application.RunAsync(PrepareEpisode());
            // check if preparation was successful, otherwise return
            if (_prepared == false) yield break;
            
            Debug.Log("LoadChapterAsync('"+episode+"', '"+chapter+"')");
            // unload episode if it was already open
            if (oldEpisode == null || oldEpisode.Id != episode)
            {
                if (oldEpisode != null)
                {
                    // LoadedEpisode already holds the new episode here, so UnloadEpisode frees the
                    // old bundles but keeps LoadedEpisode set.
                    UnloadEpisode(oldEpisode);
                }
            }

            // unload chapter if it was already open
            if (LoadedChapter == null || LoadedChapter.ChapterName != chapter || oldEpisode == null || oldEpisode.Id != episode)
            {
                // Reached when the chapter name or the episode changes. For example, going from
                // chapter "c1" to "c2" in the same episode keeps the episode bundles but rebuilds
                // every pool.
                UnloadChapter();

                // reserve loaded chapter
                LoadedChapter = new ChapterLoaderResult(chapter);

                // prepare loaders
                var chapterPath = PathUtil.GetLogicChapterPath(episode, chapter);
                // The "common" folder holds assets shared by the chapters of an episode; its
                // loader feeds the pools with global set to true.
                var commonPath = PathUtil.GetLogicChapterPath(episode, "common");
                LoadedChapter.ChapterLoader = new UnityFileAssetLoader(chapterPath);
                LoadedChapter.GlobalLoader = new UnityFileAssetLoader(commonPath);

                // define all necessary stuff to execute scripts
                // exported functions are used both by sequence and statechart system
                var exportedFunctions = new ExportedFunctions(Application);
                // The factory is passed to the statechart pool, the sequence action factory and
                // the sequence pool, so they all create bindings the same way.
                IDataBindingFactory bindingFactory = new LuaBindingFactory();
                // The same exported-function table backs both the Lua binding and
                // LoadedChapter.ExportedFunctions.
                var luaBinding = new LuaBinding(exportedFunctions);
                // use a real lua preprocessor to resolve functionnames according to exported function table
                luaBinding.Preprocessor = new LuaPreprocessor();
                // UnityDataBinding wraps the Lua binding and adds the error event and the project
                // setting below.
                IDataBinding dataBinding = new UnityDataBinding(luaBinding);
                ((UnityDataBinding)dataBinding).RegisterBindingErrorEvent(OnBindingError);
                // set current project for binding, enabling project-private .lua imports
                ((UnityDataBinding) dataBinding).SetProject(chapter);

                // Statecharts use a pool as well, make sure future instantiations are bound to our dataBinding
                StateChartPool.SetDefaultDataModel(dataBinding);
                // This must be set before CreatePools runs, because the statecharts built there
                // come from this pool.
                StateChartPool.DataBindingFactory = bindingFactory;

                // Both are stored on the chapter so the rest of the game reaches the same
                // instances that the statecharts were bound to.
                LoadedChapter.ExportedFunctions = exportedFunctions;
                LoadedChapter.DataBinding = dataBinding;

                // load default values
                if (Application.ResourceManager.CanLoad())
                    LoadedChapter.DefaultGameState = GameState.Create(LoadedChapter.ChapterLoader.GetAsset("", "gamestate", "xml"), dataBinding);
                // Each default is read only while the resource manager allows loading; otherwise
                // it stays unset on the result.
                if (Application.ResourceManager.CanLoad())
                    LoadedChapter.DefaultQuestState = LoadedChapter.ChapterLoader.GetAsset("", "notebook", "xml");

                // Load Pools into Memory
                yield return Application.RunAsync(
                    CreatePools(LoadedChapter.ChapterLoader, LoadedChapter.GlobalLoader, bindingFactory));

                // Get PoolManager
                LoadedChapter.Pools = PoolManager.Instance;

                // Both maps are keyed by scene object id, and each holds the set of names the
                // chapter's sequences use on that object.
                Dictionary<string, HashSet<string>> animations;
                Dictionary<string, HashSet<string>> visualStates;
                // This runs after CreatePools, so the sequence pool is already filled from both
                // the chapter and the common folder.
                CollectPreloadAnimations(LoadedChapter.Pools.GetPool<ActionSequencePool>(), out animations, out visualStates);
                LoadedChapter.PreloadAnimations = animations;
                LoadedChapter.PreloadVisualStates = visualStates;

                Debug.Log("Async Chapter load complete ...");
            }
        }

        /// <summary>
        /// Registered on the data binding above; it logs the failing script and its exception and
        /// does not stop the chapter.
        /// </summary>
        void OnBindingError(object sender, DataBindingErrorEventArgs e)
        {
            Debug.LogError("ERROR IN SCRIPT: " + e.Script);
            Debug.LogException(e.Exception);
        }

        /// <summary>
        /// The default preparation always succeeds; an override can do asynchronous work and leave
        /// _prepared false to make LoadChapterAsync stop.
        /// </summary>
        protected virtual IEnumerator PrepareEpisode()
        {
            _prepared = true;
            yield return null;
        }

        /// <summary>
        /// Called with no argument, it always clears LoadedEpisode. Called with the previous
        /// episode while a different one is current, it frees the bundles but keeps the current
        /// episode.
        /// </summary>
        public virtual void UnloadEpisode(EpisodeInfo oldEpisode = null)
        {
            Debug.Log("unloading Episode bundles: " + loadedEpisodeBundles.Count);
            loadedEpisodeBundles.ForEach(bundle =>
            {
                // Bundle names were set to their full file paths in LoadBundles, and that path is
                // the key removed here.
                ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundle.name);
                // Passing true also destroys the objects that were loaded from the bundle.
                bundle.Unload(true);
            });
            loadedEpisodeBundles.Clear();
            // nil current episode if no old episode was given, or new episode is same as old episode
            if (oldEpisode == null || LoadedEpisode == oldEpisode)
            {
                LoadedEpisode = null;
            }
        }

        /// <summary>
        /// The pools are unloaded and the default data model is reset before the bundles are freed.
        /// The method can be called when no chapter is loaded, and it still clears any chapter
        /// bundles.
        /// </summary>
        public void UnloadChapter()
        {
            Debug.Log("unloading chapter");
            if (LoadedChapter != null)
            {
                if (LoadedChapter.Pools != null)
                {
                    LoadedChapter.Pools.Unload();
                }

                StateChartPool.ResetDefaultDataModel();
                LoadedChapter = null;

                // Forced collection happens only when a chapter was actually loaded and the
                // application enables it.
                if (Application.ForceGarbageCollector)
                    MemoryUtil.ForceGarbageCollection("UnloadChapter");
            }

            // destroy all loaded chapter asset bundles
            Debug.Log("unloading chapter bundles: "+loadedChapterBundles.Count);
            loadedChapterBundles.ForEach(bundle =>
            {
                ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundle.name);
                bundle.Unload(true);
            });
            loadedChapterBundles.Clear();
        }

        /// <summary>
        /// Only the "Scenes" folder of the episode is read for episode bundles.
        /// </summary>
        public virtual IEnumerator LoadEpisodeBundles(string episode)
        {
            Debug.Log("loading episode bundles ...");
            // require sceneBundles for now
            var episodeDataPath = PathUtil.CombinePath(PathUtil.GetEpisodePath(episode), "Scenes");
            yield return Application.RunAsync(LoadBundles(episodeDataPath, loadedEpisodeBundles));
            Debug.Log("loaded " + loadedEpisodeBundles.Count + " episode bundles from '" + episodeDataPath + "'");
        }

        /// <summary>
        /// The data folder and the scene folder both add to the same list, so the count logged at
        /// the end covers both even though only the data path is printed.
        /// </summary>
        public IEnumerator LoadChapterBundles(string episode, string chapter)
        {
            var chapterDataPath = PathUtil.GetDataChapterPath(episode, chapter);
            var chapterScenePath = PathUtil.GetSceneChapterPath(episode, chapter);
            yield return Application.RunAsync(LoadBundles(chapterDataPath, loadedChapterBundles));
            yield return Application.RunAsync(LoadBundles(chapterScenePath, loadedChapterBundles));
            Debug.Log("loaded " + loadedChapterBundles.Count + " chapter bundles from '" + chapterDataPath + "'");
        }

        /// <summary>
        /// A missing folder ends the coroutine at once, without warming up shaders.
        /// </summary>
        private IEnumerator LoadBundles(string path, List<AssetBundle> target)
        {
            // now load included .data bundles
            if (!Directory.Exists(path))
                yield break;

            var frameTimer = new Stopwatch();
            frameTimer.Start();
            var dataDir = new DirectoryInfo(path);
            // Only files with the .data extension are loaded, in the order GetFiles returns them.
            foreach (var dataFile in dataDir.GetFiles("*.data"))
            {
                // load
                if (!Application.ResourceManager.CanLoad())
                {
                    // Loading stops when the resource manager refuses. Bundles loaded so far stay
                    // in the target list, and the shader warmup is skipped.
                    yield break;
                }

                // defer to next frame when we are running out of time
                if (frameTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                {
                    // The budget is checked before each bundle, so a single slow bundle can still
                    // go over it. For example, with FrameLoadDuration at 20 and 25 ms already
                    // spent, the next bundle waits for the next frame and the timer restarts.
                    yield return null;
                    frameTimer.Reset();
                    frameTimer.Start();
                }

                // load bundle
                var bundle = AssetBundle.CreateFromFile(dataFile.FullName);
                // A file that does not open as a bundle is skipped and not tracked.
                if (bundle != null)
                {
                    // The full path is used as the key when the reference counter entry is removed
                    // on unload.
                    bundle.name = dataFile.FullName;
                    target.Add(bundle);
                }
            }

            Debug.Log("Warmup Shaders ...");
            // Runs after every folder that exists, even one with no .data files.
            Shader.WarmupAllShaders();
            Debug.Log("DONE!");
        }

        /// <summary>
        /// Registers every asset pool, loads all statecharts from statecharts.xml, then fills each
        /// pool from the chapter folder and after that from the common folder.
        /// </summary>
        private IEnumerator CreatePools(UnityFileAssetLoader chapterLoader, UnityFileAssetLoader globalLoader,
                                        IDataBindingFactory bindingFactory)
        {
            var doc = new XmlDocument();

            var poolManager = PoolManager.Instance;

            //create and add all necessary asset pools
            var sequenceFactory = new UnitySequenceActionFactory(Application);
            sequenceFactory.Initialize(bindingFactory);

            // Each pool name is also the base name of its csv or xml file, which LoadPoolAssets
            // looks up.
            poolManager.AddPool(new ItemPool("items", CreateVisualisation, SerializeVisualisation));
            poolManager.AddPool(new ScenePool("scenes", CreateVisualisation, SerializeVisualisation));
            poolManager.AddPool(new LocationPool("positions"));
            poolManager.AddPool(new CharacterPool("characters", CreateVisualisation, SerializeVisualisation));
            poolManager.AddPool(new TextPool("texts"));
            poolManager.AddPool(new SpokenTextPool("spokentexts"));
            poolManager.AddPool(new ActionSequencePool("sequences", sequenceFactory, bindingFactory));
            poolManager.AddPool(new TopicPool("topics"));
            poolManager.AddPool(new TaskPool("tasks"));
            poolManager.AddPool(new MinigamePool("minigames", CreateVisualisation, SerializeVisualisation));

            var loadingWatch = new Stopwatch();
            var concreteLoadingWatch = new Stopwatch();

            loadingWatch.Start();

            Debug.Log("loading statecharts ...");
            // Without statecharts.xml the chapter simply has no statecharts from this step.
            if (chapterLoader.HasAssetStream("", "statecharts", "xml"))
            {
                // load all statechart definitions from a single xml file
                var reader = XmlReader.Create
                (
                    new FileStream
                    (
                        chapterLoader.GetAssetFilename("", "statecharts", "xml"),
                        FileMode.Open,
                        FileAccess.Read
                    )
                );

                try
                {
                    doc = new XmlDocument();
                    reader.Read();
                    while (!reader.EOF)
                    {
                        // ReadOuterXml already moves the reader past the element, so only the
                        // other branch calls Read; otherwise the loop would never move forward.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "scxml")
                        {
                            // One XmlDocument is reused; LoadXml replaces its content for each
                            // scxml element.
                            doc.LoadXml(reader.ReadOuterXml());
                            var id = doc.DocumentElement.GetAttribute("id");
                            StateChartPool.AddInstance(new DataInstanceId<string>(id),
                                                        StateChartPool.CreateStateChartFromDoc(id, doc));
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                }
                finally
                {
                    if(reader != null)
                        reader.Close();
                }

                // This collection runs whenever the file was read, whether or not
                // ForceGarbageCollector is set.
                MemoryUtil.ForceGarbageCollection("loaded statecharts");
            }

            Debug.Log("done. Loaded " + StateChartPool.GetNumInstances() + " statechtarts!");

            _frameTimer.Reset();
            _frameTimer.Start();

            // pre-load all assets of all pools sequentially ...
            foreach (var pool in poolManager.GetPools())
            {
                // This watch is restarted and stopped for each pool.
                concreteLoadingWatch.Reset();
                concreteLoadingWatch.Start();

                // Chapter assets load first with global false, then common assets with global
                // true, one pool at a time.
                yield return Application.RunAsyncThreadded(LoadPoolAssets(pool, chapterLoader, false, UnityEngine.Application.isEditor));
                yield return Application.RunAsync(LoadPoolAssets(pool, globalLoader, true, UnityEngine.Application.isEditor));

                if(Application.ForceGarbageCollector)
                    MemoryUtil.ForceGarbageCollection("Loaded Pool '"+pool.Name+"'");

                concreteLoadingWatch.Stop();
                // Waits one frame between pools.
                yield return null;
            }

            if(Application.ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("Loaded All Pools");

            loadingWatch.Stop();
            _frameTimer.Stop();

            Debug.Log("Assets loaded in " + loadingWatch.ElapsedMilliseconds + " ms");
        }

        private bool IsLargePool(BaseAssetPool pool) {
            if(pool is ActionSequencePool)
                return true;
            if(pool is SpokenTextPool)
                return true;
            return false;
        }

        /// <summary>
        /// CSV data is tried first. If there is no CSV or FromCsv returns false, the pool's xml
        /// file is streamed one asset element at a time. In the editor, sequence pools, and any
        /// pool without an xml file, use the loader's GetAssets nodes instead.
        /// </summary>
        private IEnumerator LoadPoolAssets(BaseAssetPool pool, UnityFileAssetLoader loader, bool global, bool isEditor)
        {
            var csv = loader.GetTextAsset("", pool.Name, "csv");
            // The CSV reader is closed on both branches, whether it was parsed or rejected.
            if(csv != null && pool.FromCsv(csv, global)) {
                csv.Close();
            } else {
                if(csv != null) {
                    csv.Close();
                }

                var doc = new XmlDocument();
                if (loader.HasAssetStream("", pool.Name, "xml"))
                {
                    // always direct-read ActionSequence pools - this saves a lot of memory in the editor, but is slow for applications
                    if (!isEditor || !(pool is ActionSequencePool))
                    {
                        using (var fs = new FileStream(loader.GetAssetFilename("", pool.Name, "xml"), FileMode.Open, FileAccess.Read))
                        {
                            using (var reader = XmlReader.Create(fs))
                            {
                                reader.Read();
                                while (!reader.EOF)
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "asset")
                                    {
                                        doc.LoadXml(reader.ReadOuterXml());
                                        pool.FromXml(doc.DocumentElement, loader, global);
                                    }
                                    else
                                    {
                                        reader.Read();
                                    }
                                }
                                reader.Close();
                            }
                        }
                        // Ending here keeps the streaming path from also running the GetAssets
                        // fallback below.
                        yield break;
                    }
                }
                
                foreach(var node in loader.GetAssets(pool.Name))
                {
                    // The XPath "//asset" picks the first asset element anywhere in the node's
                    // document.
                    pool.FromXml(node.SelectSingleNode("//asset"), loader, global);
                }
            }
        }

        /// <summary>
        /// Parses one asset's XML string and passes its root element to the pool.
        /// </summary>
        private IEnumerator DoParse(BaseAssetPool pool, string xml, UnityFileAssetLoader loader, bool global) {
            var node = new XmlDocument();
            node.LoadXml(xml);
            pool.FromXml(node.DocumentElement, loader, global);
            yield break;
        }

        /// <summary>
        /// Goes through the initial and preload actions of every sequence. For example, two
        /// sequences that both play "walk" on "door" give animations["door"] = {"walk"}. An action
        /// that implements both interfaces adds to both maps.
        /// </summary>
        private void CollectPreloadAnimations(ActionSequencePool sequencePool,
            out Dictionary<string, HashSet<string>> animations,
            out Dictionary<string, HashSet<string>> visualStates)
        {
            animations = new Dictionary<string, HashSet<string>>();
            visualStates = new Dictionary<string, HashSet<string>>();
            
            var sequences = sequencePool.GetTypedAssets();
            foreach (var sequence in sequences)
            {
                List<SeqAction> allSequenceActions = new List<SeqAction>();
                allSequenceActions.AddRange(sequence.GetInitialActions());
                allSequenceActions.AddRange(sequence.GetPreloadActions());
                foreach (var action in allSequenceActions)
                {
                    var animationUser = action as IAnimationUser;
                    if (animationUser != null)
                    {
                        var actionScene = animationUser.GetSceneObjectId();
                        var actionAnim = animationUser.GetAnimation();
                        if (!animations.ContainsKey(actionScene))
                        {
                            animations.Add(actionScene, new HashSet<string>());
                        }
                        if (!animations[actionScene].Contains(actionAnim))
                        {
                            animations[actionScene].Add(actionAnim);
                        }
                    }

                    var visualStateUser = action as IVisualStateUser;
                    if (visualStateUser != null)
                    {
                        var actionScene = visualStateUser.GetSceneObjectId();
                        var actionVisualState = visualStateUser.GetVisualState();
                        if (!visualStates.ContainsKey(actionScene))
                        {
                            visualStates.Add(actionScene, new HashSet<string>());
                        }
                        if(!visualStates[actionScene].Contains(actionVisualState))
                        {
                            visualStates[actionScene].Add(actionVisualState);
                        }
                    }
                }
            }
        }

        private Visualisation CreateVisualisation(XmlNode visNode)
        {
            return null;
        }

        private void SerializeVisualisation(Visualisation visualisation, XmlElement vis)
        {
        }

        /// <summary>
        /// Passing false frees the bundle data but keeps the objects already loaded from it. Null
        /// entries, which include destroyed bundles, are skipped, and LoadedEpisode and
        /// LoadedChapter are left unchanged.
        /// </summary>
        internal void UnloadOpenedBundles()
        {
            if(loadedEpisodeBundles != null) {
                loadedEpisodeBundles.ForEach(bundle => {
                    if(bundle != null) {
                        ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundle.name);
                        bundle.Unload(false);
                    }
                });
                loadedEpisodeBundles.Clear();
            }
            
            if(loadedChapterBundles != null) {
                loadedChapterBundles.ForEach(bundle => {
                    if(bundle != null) {
                        ReferenceCounter.RemoveDetailedReference(typeof(AssetBundle), bundle.name);
                        bundle.Unload(false);
                    }
                });
                loadedChapterBundles.Clear();
            }
        }
    }
}
