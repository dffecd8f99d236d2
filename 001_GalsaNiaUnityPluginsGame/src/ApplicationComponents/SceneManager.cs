using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;
using System.Diagnostics;
using GalsaNia.UnityPlugins.Game.Util;
using LumenWorks.Framework.IO.Csv;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class SceneManager : AbstractApplicationComponent
    {
        private readonly SceneObjectMap _sceneObjects;
        public bool SendLogicEnter { get; set; }
        public bool ClearScenesBeforeChange { get; set; }
        public bool ShowBusyViewOnLoad { get; set; }
        public bool PreloadAnimations { get; set; }
        public bool PreloadAllAnimations { get; set; }
        public string CurrentStatus { get; private set; }
        public delegate void SceneChangeActionHandler(SceneChangeRequest request, SceneChangeActions actions);

        public Stopwatch LastLoadTime { get; private set; }

        public bool HasError { get; private set; }
        public bool IsLoading { get; private set; }
        public string LoadedScene { get; private set; }

        public EventUtil<SceneChangeActionHandler> SceneChangeRequested = new EventUtil<SceneChangeActionHandler>();       

        public delegate void SceneChangeHandler(SceneChangeRequest request);

        public EventUtil<SceneChangeHandler> SceneChange = new EventUtil<SceneChangeHandler>();
        public EventUtil<SceneChangeHandler> SceneChanged = new EventUtil<SceneChangeHandler>();

        public EventUtil<SceneChangeActionHandler> SceneChangeComplete = new EventUtil<SceneChangeActionHandler>();

        public SceneSettings CurrentSceneSettings { get; private set; }

        private readonly Queue<AutoAnimationItem> _animationLoadingQueue = new Queue<AutoAnimationItem>();
        private readonly List<AttachmentTargetIdentifier> _attachmentTargets;
        private readonly List<ScenePortal> _portals;

        HashSet<AutoAnimationItem> preloadAnimations = new HashSet<AutoAnimationItem>();

        public SceneManager(AbstractGameApplication application)
            : base(application)
        {
            _sceneObjects = new SceneObjectMap(this);
            _attachmentTargets = new List<AttachmentTargetIdentifier>();
            _portals = new List<ScenePortal>();

            LastLoadTime = new Stopwatch();

            SendLogicEnter = true;
            ClearScenesBeforeChange = false;

            ShowBusyViewOnLoad = false;
            HasError = false;
            IsLoading = false;
            PreloadAnimations = true;
            PreloadAllAnimations = true;
            CurrentStatus = "Idle";

            CurrentSceneSettings = null;

            LoadedScene = "";
        }

        private void RaiseSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
        {
            SceneChangeRequested.Invoke(new object[] { request, actions });
        }

        private void RaiseSceneChange(SceneChangeRequest request)
        {
            SceneChange.Invoke(new object[] { request });
        }

        private void RaiseSceneChanged(SceneChangeRequest request)
        {
            SceneChanged.Invoke(new object[] { request });
        }

        private void RaiseSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
        {
            SceneChangeComplete.Invoke(new object[] { request, actions });
        }

        public void ChangeScene(SceneChangeRequest request)
        {
            Application.RunAsync(ChangeSceneAsync(request));
        }

        public IEnumerable<SceneObjectBase> GetAllObjects()
        {
            return _sceneObjects.Values.SelectMany(locationMap => locationMap.Values).Distinct();
        }

        public IEnumerable<LogicSceneObjectBase> GetInteractableObjects()
        {
            string currentScene = Context.GameState.GetCurrentSceneId();
            string currentShot = Context.GameState.GetCurrentShot();

            foreach (KeyValuePair<string, LocationMap> sceneObject in _sceneObjects)
            {
                ItemAsset itemAsset = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(sceneObject.Key);

                if (itemAsset == null)
                {
                    itemAsset = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(sceneObject.Key);
                }

                if (itemAsset != null && itemAsset.IsPickable())
                {
                    if (itemAsset.CurrentState.CurrentLocation == "inactive")
                    {
                        if (Context.Party.IsCharacterInParty(itemAsset.Id) && Equals(itemAsset.CurrentState.CurrentScene, currentScene))
                        {
                            if (sceneObject.Value.ContainsKey(itemAsset.CurrentState.CurrentLocation))
                            {
                                yield return sceneObject.Value[itemAsset.CurrentState.CurrentLocation] as LogicSceneObjectBase;
                            }
                        }
                    }
                    else
                    {
                        Location location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(itemAsset.CurrentState.CurrentLocation);

                        if (location != null && location.HasLocation(currentScene, currentShot))
                        {
                            if (sceneObject.Value.ContainsKey(location.Id))
                            {
                                yield return sceneObject.Value[location.Id] as LogicSceneObjectBase;
                            }
                        }
                    }
                }
            }
        }

        public SceneObjectBase GetObject(string sceneObjectId)
        {
            if (sceneObjectId == "")
            {
                return null;
            }
            Character characterAsset = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(sceneObjectId);

            if (characterAsset != null)
            {
                return GetCharacter(characterAsset);
            }

            ItemAsset itemAsset = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(sceneObjectId);
            if (itemAsset != null)
            {
                return GetItem(itemAsset);
            }


            return _sceneObjects.Find(sceneObjectId, "");
        }

        public SceneItem GetItem(string itemId)
        {
            ItemAsset asset = PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(itemId);
            if (asset == null)
            {
                return null;
            }
            return _sceneObjects.Find(itemId, asset.CurrentState.CurrentLocation) as SceneItem;
        }

        public SceneItem GetItem(ItemAsset item)
        {
            return _sceneObjects.Find(item.Id, item.CurrentState.CurrentLocation) as SceneItem;
        }

        public SceneCharacter GetCharacter(string characterId)
        {
            Character asset = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(characterId);
            if (asset == null)
            {
                return null;
            }
            return _sceneObjects.Find(characterId, asset.CurrentState.CurrentLocation) as SceneCharacter;
        }

        public AttachmentTargetIdentifier GetAttachmentTarget(string targetId)
        {
            return _attachmentTargets.Find(target => target.Identifier == targetId);
        }

        public SceneCharacter GetAvatarCharacter()
        {
            if (Context != null && Context.CurrentCharacter != null)
            {
                return GetCharacter(Context.CurrentCharacter);
            }
            return null;
        }

        public SceneCharacter GetCharacter(Character character)
        {
            return _sceneObjects.Find(character.Id, character.CurrentState.CurrentLocation) as SceneCharacter;
        }

        public IEnumerator ChangeSceneAsync(SceneChangeRequest request)
        {
            if (IsLoading)
            {
                UnityEngine.Debug.LogWarning("[SceneChange] already loading a scene!!!");
                yield break;
            }            

            if(Context != null)
                Application.BusyView.Show(BusyView.Cause.LoadingScene);

            IsLoading = true;
            LastLoadTime.Reset();
            LastLoadTime.Start();

            if (Context != null)
                request.FromSceneId = Context.GameState.GetCurrentSceneId();
            else
                request.FromSceneId = "unknown";

            UnityEngine.Debug.Log("[SceneChange] scene change requested from '" + request.FromSceneId + "' to '" + request.TargetSceneId + "' shot: " + request.TargetShot + ")");

            LoadedScene = "";

            if (Control != null) Control.BlockInteraction(BlockOperations.SceneChange);

            CurrentStatus = "ExitActions";

			yield return null;
            
            SceneChangeActions exitActions = new SceneChangeActions();
            RaiseSceneChangeRequested(request, exitActions);

            if (!Application.Paused && request.ExitFadeTime > 0)
            {
                yield return new WaitForSeconds(request.ExitFadeTime);
            }
            while (!exitActions.IsDone())
                yield return null;

            CurrentStatus = "SceneChangeEvent";
            yield return null;

			RaiseSceneChange(request);

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            UnityEngine.Debug.Log("[SceneChange] Changining level ...");

            if (ClearScenesBeforeChange)
            {
                UnityEngine.Debug.Log("[SceneChange] Unloading animations ...");
                CurrentStatus = "UnloadingAnimations";
                yield return null;
                UnityEngine.Debug.Log("[SceneChange] ... animations unloaded");

                UnityEngine.Debug.Log("[SceneChange] Unloading unused assets ...");
                CurrentStatus = "UnloadUnusedAssets";
                yield return new WaitForEndOfFrame();
                yield return Resources.UnloadUnusedAssets();
                UnityEngine.Debug.Log("[SceneChange] ... unloaded");

                CurrentStatus = "ClearingScene";
                yield return null;
                UnityEngine.Debug.Log("[SceneChange] clearing scene ...");
                yield return UnityEngine.Application.LoadLevelAsync("empty");
                UnityEngine.Debug.Log("[SceneChange] ... scene cleared!");

                UnityEngine.Debug.Log("[SceneChange] forcing garbage collector ...");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                UnityEngine.Debug.Log("[SceneChange] ... garbage collector forced!");

                CurrentStatus = "UnloadUnusedAssets";
                yield return new WaitForEndOfFrame();
                UnityEngine.Debug.Log("[SceneChange] Unloading unused assets ...");
                yield return Resources.UnloadUnusedAssets();
                UnityEngine.Debug.Log("[SceneChange] ... unloaded");

                CurrentStatus = "SceneCleared!";
                yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));

                MemoryUtil.ForceGarbageCollection("scene cleared");
            }

            if (Application.ChapterLoader.LoadedEpisode != null)
            {
                CurrentStatus = "LoadingBundles";
                yield return null;

                UnityEngine.Debug.Log("[SceneChange] loading bundles: " +
                                      Application.ChapterLoader.LoadedEpisode.Id + ": " + 
                                      Application.ChapterLoader.LoadedChapter.ChapterName + " ...");
                yield return Application.RunAsync(Application.ChapterLoader.LoadEpisodeBundles(Application.ChapterLoader.LoadedEpisode.Id));
                yield return Application.RunAsync(Application.ChapterLoader.LoadChapterBundles(Application.ChapterLoader.LoadedEpisode.Id, Application.ChapterLoader.LoadedChapter.ChapterName));
                UnityEngine.Debug.Log("[SceneChange] ... bundles loaded");
            }

            CurrentStatus = "LoadingScene";
            yield return null;
            UnityEngine.Debug.Log("[SceneChange] loading level ...");

            AsyncOperation loader = UnityEngine.Application.LoadLevelAsync(request.TargetSceneId);
            if (loader == null)
            {
                UnityEngine.Debug.LogError("Scene '" + request.TargetSceneId + "' does not exist!");
                if (Context != null)
                    Application.BusyView.Hide(BusyView.Cause.LoadingScene);
                if (Control != null) Control.UnblockInteraction(BlockOperations.SceneChange);
                CurrentStatus = "Idle";
                IsLoading = false;

                yield break;
            }

            loader.allowSceneActivation = false;
            while (loader.progress < 0.9f)
            {
                CurrentStatus = "LoadingScene " + (100 * loader.progress).ToString("00.0") + "%";
                yield return null;
            }
            UnityEngine.Debug.Log("[SceneChange] ... level loaded!");

            stopwatch.Stop();
            UnityEngine.Debug.Log("[SceneChange] ... level changed in " + stopwatch.ElapsedMilliseconds + " ms!");

            CurrentStatus = "SceneLoaded";
            yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(10));
            if (Application.ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("scene loaded");

            CurrentStatus = "Activating scene!";
            yield return null;

            loader.allowSceneActivation = true;
            while (!loader.isDone)
            {
                yield return null;
            }

            if (Application.ForceGarbageCollector)
                MemoryUtil.ForceGarbageCollection("scene activated");

            CurrentSceneSettings = FindBehaviour<SceneSettings>();

            CurrentStatus = "ResourceMangerUpdate";
            yield return null;
            SetComponentBehaviours<ResourceManager>(Application.ResourceManager);
            SetComponentBehaviours<GuiSystem>(Application.GuiSystem);
            SetComponentBehaviours<QualityManager>(Application.QualityManager);
            yield return null;

            UnityEngine.Debug.Log("[SceneChange] unloading bundles ...");
            Application.ChapterLoader.UnloadOpenedBundles();
            UnityEngine.Debug.Log("[SceneChange] ... bundles unloaded");

            CurrentStatus = "PreloadingAnimations";
            yield return null;
            if (PreloadAnimations)
            {
                yield return Application.RunAsync(PreloadAnimationsAsync());
            }

            MemoryUtil.ForceGarbageCollection("animations preloaded");

            CurrentStatus = "LoadingEmotions";
            yield return null;
            yield return Application.RunAsync(LoadEmotionsAsync());

            CurrentStatus = "IdentifySceneObjects";
            yield return null;

            foreach (var offPoint in UnityEngine.Object.FindObjectsOfType<CharacterOffPosition>())
            {
                DisableObstacle(offPoint);
            }

            List<SceneObjectBase> objects = IdentifySceneObjects(request.TargetSceneId);
            SetComponentBehaviours<SceneManager>(this);
            InitializeSceneObjects(objects, request.TargetSceneId);

            CurrentStatus = "SceneChangedEvent";
            yield return null;
            RaiseSceneChanged(request);

            CurrentStatus = "LogicEnter";
            yield return null;

            if (Context != null)
            {
                Scene scene = PoolManager.Instance.GetPool<ScenePool>().GetTypedAssetById(request.TargetSceneId);
                if (scene != null)
                {
                    if (SendLogicEnter)
                    {
                        Context.GoToScene(scene, request.TargetShot);
                    }
                    else
                    {
                        Context.GameState.SetCurrentSceneId(scene.Id);
                        Context.GameState.SetCurrentShot(request.TargetShot);
                    }                    
                }
                UnityEngine.Debug.Log("[SceneChange] Logic scene change complete");

                Application.BusyView.Hide(BusyView.Cause.LoadingScene);
            }

                LoadedScene = request.TargetSceneId;

            CurrentStatus = "SpawnCharacter";
            CurrentStatus = "EnterActions";
            SceneChangeActions enterActions = new SceneChangeActions();
            RaiseSceneChangeComplete(request, enterActions);

            while (!enterActions.IsDone())
            {
                yield return null;
            }
            UnityEngine.Debug.Log("[SceneChange] enter actions complete");

            if (Control != null) Control.UnblockInteraction(BlockOperations.SceneChange);

            LastLoadTime.Stop();
            UnityEngine.Debug.Log("[SceneChange] game scene change complete in " + LastLoadTime.ElapsedMilliseconds + " ms!");

            CurrentStatus = "Idle";
            IsLoading = false;
        }


        private IEnumerator UnloadAnimationsAsync()
        {
            Stopwatch unloadingTimer = Stopwatch.StartNew();
            AbstractAutoAnimationController[] autoAnimControllers = UnityEngine.Object.FindObjectsOfType<AbstractAutoAnimationController>() as AbstractAutoAnimationController[];

            foreach (AbstractAutoAnimationController animationState in autoAnimControllers)
            {
                if (animationState.Config == null) continue;
                foreach (AutoAnimationState state in animationState.Config.States)
                {
                    foreach (AutoAnimationItem autoAnimation in state.Animations)
                    {
                        while (autoAnimation.IsLoading)
                        {
                            if (unloadingTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                            {
                                yield return null;
                                unloadingTimer.Reset();
                                unloadingTimer.Start();
                            }
                        }
                        autoAnimation.Unload();

                        if (unloadingTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                        {
                            yield return null;
                            unloadingTimer.Reset();
                            unloadingTimer.Start();
                        }
                    }
                }
            }
            Application.ResourceManager.ClearAnimations();
            yield return null;
        }

        private IEnumerator PreloadAnimationsAsync()
        {
            int counter = 0;
            Stopwatch loadingTimer = new Stopwatch();
            Stopwatch loadDurationTimer = new Stopwatch();
            UnityEngine.Debug.Log("[SceneChange] preloading animations ...");
            loadingTimer.Start();
            loadDurationTimer.Start();
            AbstractAutoAnimationController[] autoAnimControllers = UnityEngine.Object.FindObjectsOfType<AbstractAutoAnimationController>() as AbstractAutoAnimationController[];

            foreach (AbstractAutoAnimationController animationState in autoAnimControllers)
            {
                if (animationState.Config == null) continue;
                SceneObjectIdentifier identifier = animationState.GetComponent<SceneObjectIdentifier>();
                foreach (AutoAnimationState state in animationState.Config.States)
                {
                    bool  visualStatePreload = IsPreloadState(identifier.AssetId, state.name);


                    foreach (AutoAnimationItem autoAnimation in state.Animations)
                    {
                        if (!autoAnimation.Preload && (!PreloadAllAnimations && !IsSequenceStartAnimation(identifier.AssetId, autoAnimation.name)))
                        {
                            continue;
                        }
                        autoAnimation.SetPermanent();
                        _animationLoadingQueue.Enqueue(autoAnimation);
                        visualStatePreload = true;

                        if (loadDurationTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                        {
                            yield return null;
							loadDurationTimer.Reset();
							loadDurationTimer.Start();
                        }
                    }


                    if (!visualStatePreload) continue;
                    // check random animations
                    foreach (AutoAnimationItem autoAnimation in state.Animations)
                    {
                        if (!autoAnimation.RandomPlay || (autoAnimation.IsLoaded && autoAnimation.IsLoading))
                            continue;

                        _animationLoadingQueue.Enqueue(autoAnimation);

                        if (loadDurationTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                        {
                            yield return null;
							loadDurationTimer.Reset();
							loadDurationTimer.Start();
                        }
                    }
                }
            }

            while (_animationLoadingQueue.Count > 0)
            {
                AutoAnimationItem autoAnimation = _animationLoadingQueue.Dequeue();
                autoAnimation.Load();

                do
                {
                    if (loadDurationTimer.ElapsedMilliseconds > Application.FrameLoadDuration)
                    {
                        yield return null;
                        loadDurationTimer.Reset();
                        loadDurationTimer.Start();
                    }
                } while (!autoAnimation.IsLoaded);

                counter ++;
            }

            if (Context != null && Context.SequencePlayer.IsActive)
            {
                ((UnitySequencePlayer)Context.SequencePlayer).PreloadActiveSequence();
            }

            UnityEngine.Object[] autoAnimations = UnityEngine.Object.FindSceneObjectsOfType(typeof (AbstractAutoAnimationController));
            for (int i = 0; i < autoAnimations.Length; i++)
            {
                var autoAnimation = (AbstractAutoAnimationController)autoAnimations[i];
                autoAnimation.PreloadComplete();
            }

            loadingTimer.Stop();
            UnityEngine.Debug.Log("[SceneChange] ... preloaded " + counter + " animations in " + loadingTimer.ElapsedMilliseconds + " ms.");
        }

        private IEnumerator LoadEmotionsAsync()
        {
            Stopwatch emotionTimer = new Stopwatch();
            emotionTimer.Start();
            // init emotions
            UnityEngine.Object[] emotions = UnityEngine.Object.FindObjectsOfType(typeof(FacialExpressionController));
            for (int i = 0; i < emotions.Length; i++)
            {
                var emotion = (FacialExpressionController)emotions[i];
                if (emotion != null)
                {
                    IEnumerator emotionAwake = emotion.AsyncAwake(emotionTimer, Application.FrameLoadDuration, Application.ForceGarbageCollector);
                    while (emotionAwake.MoveNext())
                    {
                        yield return emotionAwake.Current;
                    }
                }
            }
        }

        private bool IsSequenceStartAnimation(string charId, string animName)
        {
            HashSet<string> animSet;
            return Application.ChapterLoader.LoadedChapter.PreloadAnimations.TryGetValue(charId, out animSet) && animSet.Contains(animName);
        }

        private bool IsPreloadState(string charId, string visualState)
        {
            HashSet<string> stateSet;
            return Application.ChapterLoader.LoadedChapter.PreloadVisualStates.TryGetValue(charId, out stateSet) && stateSet.Contains(visualState);
        }

        public delegate bool ScriptCondition<in T>(T script) where T : Behaviour;

        public T FindBehaviour<T>(ScriptCondition<T> condition) where T : Behaviour
        {
            var scripts = UnityEngine.Object.FindObjectsOfType(typeof(T));
            foreach (T script in scripts)
            {
                if (condition(script))
                {
                    return script;
                }
            }
            return null;
        }

        public T FindBehaviour<T>() where T : Behaviour
        {
            var scripts = UnityEngine.Object.FindObjectsOfType(typeof(T));
            foreach (T script in scripts)
            {
                return script;
            }
            return null;
        }

        public IEnumerable<T> FindBehaviours<T>(ScriptCondition<T> condition) where T : Behaviour
        {
            var scripts = UnityEngine.Object.FindObjectsOfType<T>() as T[];
            if (scripts != null && scripts.Length > 0)
            {
                foreach (var script in scripts)
                {
                    if (condition(script))
                    {
                        yield return script;
                    }
                }
            }
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            base.OnSceneChange(request);
            _sceneObjects.Destroy();
            _attachmentTargets.Clear();
            _portals.Clear();
        }

        private List<SceneObjectBase> IdentifySceneObjects(string targetSceneId)
        {
            _attachmentTargets.Clear();
            _attachmentTargets.AddRange(UnityEngine.Object.FindObjectsOfType<AttachmentTargetIdentifier>());
            _portals.Clear();
            foreach (var link in UnityEngine.Object.FindObjectsOfType<OffMeshLink>())
            {
                _portals.Add(new ScenePortal(link));
            }
            _sceneObjects.Clear();
            var result = new List<SceneObjectBase>();
            foreach (var identifier in UnityEngine.Object.FindObjectsOfType(typeof(SceneObjectIdentifier)))
            {
                var script = (SceneObjectIdentifier)identifier;
                try
                {
                    var item = PoolManager.Instance.GetAssetById(script.AssetId) as ItemAsset;
                    if (item != null)
                        result.Add(_sceneObjects.Insert(item, script, targetSceneId));
                    else
                        result.Add(_sceneObjects.Insert(script, targetSceneId));
                }
                catch (ArgumentException)
                {
                    UnityEngine.Debug.LogWarning(
                        string.Format("The AssetIdentifier for '{0}' is duplicated. Unable to add '{1}'", script.AssetId,
                            GameObjectUtil.GetGameObjectPath(script.gameObject)));
                }                
            }

            return result;
        }

        private void InitializeSceneObjects(List<SceneObjectBase> objects, string targetSceneId)
        {
            objects.ForEach(delegate(SceneObjectBase obj)
            {
                obj.InitState(targetSceneId, Context != null ? Context.GameState.GetPersistenceState(obj.Identifier.AssetId) : new PersistenceState(new System.Xml.XmlDocument().CreateElement("state")));
            });
        }

        public void RefreshSceneObjects()
        {
            foreach (var assetId in _sceneObjects.Keys)
            {
                RefreshSceneObject(assetId);
            }
        }

        public void RefreshSceneObject(string assetId)
        {
            if (_sceneObjects.ContainsKey(assetId))
            {
                string currentScene = Context.GameState.GetCurrentSceneId();
                PersistenceState persistenceState = Context.GameState.GetPersistenceState(assetId);
                foreach (var locationTable in _sceneObjects[assetId])
                {
                    locationTable.Value.InitState(currentScene, persistenceState);
                }
            }
        }

        private GameObject FindWithTag(string assetId, string tag)
        {
            GameObject result = null;
            SceneObjectBase script = GetObject(assetId);
            if (script != null)
            {
                result = script.GetFirstObjectWithTag(tag);
                if (result == null)
                {
                    UnityEngine.Debug.LogWarning("Couldn't resolve '" + tag + "' of asset '" + assetId + "'.");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("Couldn't resolve asset '" + assetId + "'");
            }

            return result;
        }

        internal void SetObjectEnabled(string sceneObjectId, bool state)
        {
            SceneObjectBase sceneObject = GetObject(sceneObjectId);
            if (sceneObject != null)
            {
                if (state)
                {
                    sceneObject.EnableAsset();
                }
                else
                {
                    sceneObject.DisableAsset(false);
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("SceneOject '" + sceneObjectId + "' was not found. Unable to enable/disable.");
            }
        }

        internal void AttachObjectTo(string sceneObjectId, string targetId)
        {
            SceneObjectBase sceneObject = GetObject(sceneObjectId);
            if (sceneObject != null)
            {
                sceneObject.AttachTo(targetId);
            }
            else
            {
                UnityEngine.Debug.LogWarning("[Attachment] SceneOject '" + sceneObjectId + "' was not found. Unable to attach to '" + targetId + "'");
            }
        }

        internal Path FindPath(SceneCharacter agent, Vector3 target, bool constrainToNavmesh)
        {
            Vector3 source = agent.Position;

            int agentLAyer = agent.GetNavLayerMask(Context.GameState.GetCurrentSceneId());
            
            NavMeshHit targetNavmeshPosition;
            NavMesh.SamplePosition(target, out targetNavmeshPosition, 100, agentLAyer);

            NavMeshHit sourceHit;
            NavMesh.SamplePosition(source, out sourceHit, 100, agentLAyer);

            NavMeshPath path = new NavMeshPath();
            NavMesh.CalculatePath(sourceHit.position, targetNavmeshPosition.position, agentLAyer, path);
            var result = Path.Create(path.corners, _portals, agent);
            if (path.status == NavMeshPathStatus.PathPartial)
            {
                UnityEngine.Debug.LogWarning("Partial Path - trying to complete on good faith");
                result.JoinBack(targetNavmeshPosition.position);
            }

            if (result.Nodes.Count == 0)
                return result;

            result.JoinFront(source);
            if(!constrainToNavmesh)
                result.JoinBack(target);
            return result;
        }

        internal IEnumerable<CharacterOffPosition> GetOffPositions(string sceneObjectId, int navFlag)
        {
            return FindBehaviours<CharacterOffPosition>(sp => sp.Character == sceneObjectId || sp.Character == "")
                .Where(sp => sp.navigationLayer == 0 ||  ((1 << sp.navigationLayer) & navFlag) == (1 << sp.navigationLayer));
        }

        internal CharacterOffPosition GetOffPosition(SceneCharacter sceneCharacter, SceneCharacter newAvatar)
        {
            return GetOffPositions(sceneCharacter.Character.Id, sceneCharacter.GetNavLayerMask(Context.CurrentScene.Id)).
                OrderBy(op => RateCollision(op, sceneCharacter, newAvatar)).FirstOrDefault();
        }

        internal CharacterOffPosition GetOffPosition(SceneCharacter sceneCharacter, float maxRange)
        {
            return GetOffPositions(sceneCharacter.Character.Id, sceneCharacter.GetNavLayerMask(Context.CurrentScene.Id)).
                Where(op => RateCloseness(op, sceneCharacter) < maxRange).OrderBy(op => RateCloseness(op, sceneCharacter)).FirstOrDefault();
        }

        internal void EnableObstacle(CharacterOffPosition offPoint)
        {
            var navObstacle = offPoint.gameObject.GetComponentInChildren<NavMeshObstacle>();
            if(navObstacle != null)
            {
                navObstacle.enabled = true;
            }
        }

        internal void DisableObstacle(CharacterOffPosition offPoint)
        {
            var navObstacle = offPoint.gameObject.GetComponentInChildren<NavMeshObstacle>();
            if(navObstacle != null)
            {
                navObstacle.enabled = false;
            }
        }

        private float RateCloseness(CharacterOffPosition op, SceneCharacter current)
        {
            if(op == null || current == null)
            {
                return 0;
            }
            return Vector3.Distance(op.Position, current.Position);
        }


        private float RateCollision(CharacterOffPosition op, SceneCharacter old, SceneCharacter next)
        {
            if (op == null || old == null)
            {
                return 0;
            }
            if (next == null)
            {
                return RateCloseness(op, old);
            }
            Vector3 offPointDir = op.Position - old.Position;
            Vector3 avatarDir = next.GameObject.transform.position - old.Position;
            float colFactor = Vector3.Dot(avatarDir.normalized, offPointDir.normalized);
            return offPointDir.magnitude * Math.Max(0.1f, colFactor );
        }

    }
}
