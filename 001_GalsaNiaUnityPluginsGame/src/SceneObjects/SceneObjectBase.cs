/*
 * Wraps a Unity object hierarchy as a game scene object. The constructor binds it to its
 * identifier and animation provider. InitState then applies saved persistence data, and Destroy
 * drops every reference when the scene changes. Tag lookups walk the hierarchy depth-first and
 * cache the first hit per tag, and the attachment source, focus and move helpers build on them.
 * Visual state, animation and attachment requests go to the provider or to an attachment target
 * found through the manager, and failures are reported through the completion callback.
 * LogicSceneObjectBase follows an item asset and uses its location to decide whether it shows in
 * the current scene, while SceneAtmoObject keeps its enabled flag and visual state in persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// Holds the state shared by all scene objects; subclasses decide what happens when the
    /// provider reports a new visual state.
    /// </summary>
    public abstract class SceneObjectBase
    {
        protected SceneManager _manager;
        protected SceneObjectIdentifier _identifier;
        /// <summary>
        /// Both providers come from the same GetComponent lookup in the constructor; visual state
        /// calls go through this one and animation calls through _animationProvider.
        /// </summary>
        protected AbstractAnimationProvider _visualStateProvider;
        protected AbstractAnimationProvider _animationProvider;
        /// <summary>
        /// Null until InitState runs. Every method that writes saved data checks it for null first,
        /// so calls made before InitState change only the scene.
        /// </summary>
        protected PersistenceState _persistence;
        /// <summary>
        /// Maps a tag to the first match found by GetFirstObjectWithTag, including null when
        /// nothing matched, so a miss is not searched again.
        /// </summary>
        protected Dictionary<string, GameObject> _tagCache = new Dictionary<string,GameObject>();

        GameObject _attachmentSource;
        /// <summary>
        /// The target this object is currently attached to; Detach releases and clears it before
        /// any new attachment is made.
        /// </summary>
        AttachmentTargetIdentifier _currentAttachment;

        /// <summary>
        /// GameObject resolves through the identifier, so _identifier must be assigned before the
        /// provider lookups. The identifier is then pointed back at this object, and
        /// OnVisualStateChanged is subscribed when a provider exists.
        /// </summary>
        public SceneObjectBase(SceneManager manager, SceneObjectIdentifier identifier)
        {
            _manager = manager;
            _identifier = identifier;

            _visualStateProvider = GameObject.GetComponent(typeof(AbstractAnimationProvider)) as AbstractAnimationProvider;
            _animationProvider = GameObject.GetComponent(typeof(AbstractAnimationProvider)) as AbstractAnimationProvider;

            identifier.SetSceneObject(this);

            if (_visualStateProvider != null)
                _visualStateProvider.RegisterVisualStateChangedEvent(OnVisualStateChanged);
        }

        /// <summary>
        /// Null when no identifier is set, which is the case after Destroy; several helpers below
        /// check this before touching the hierarchy.
        /// </summary>
        public GameObject GameObject
        {
            get
            {
                if (_identifier == null)
                    return null;

                return _identifier.gameObject;
            }
        }

        /// <summary>
        /// Uses the first object tagged AttachmentSource (cached per tag) and falls back to the
        /// root object, so it is null only when the scene object itself is gone.
        /// </summary>
        public GameObject AttachmentSource
        {
            get
            {
                _attachmentSource = GetFirstObjectWithTag("AttachmentSource");

                if (_attachmentSource == null)
                    _attachmentSource = GameObject;

                return _attachmentSource;
            }
        }

        public SceneObjectIdentifier Identifier
        {
            get { return _identifier; }
        }

        public PersistenceState Persistence
        {
            get { return _persistence; }
        }

        /// <summary>
        /// Hands the saved state to each MonoBehaviour on the root object that implements
        /// IPersistenceBehaviour; children are not searched. If an attachment was saved, the object
        /// reattaches to its target id. _persistence is set first, so AttachTo writes the same id
        /// back.
        /// </summary>
        internal virtual void InitState(string currentSceneId, PersistenceState persistence)
        {
            _persistence = persistence;
            foreach (IPersistenceBehaviour behaviour in GameObject.GetComponents<MonoBehaviour>().OfType<IPersistenceBehaviour>())
                behaviour.SetPersistence(persistence);

            if (persistence.HasData("attachment"))
                AttachTo(persistence.GetData("attachment", "targetId", (string)null));
        }

        /// <summary>Destroy the scene object and free all loaded resources.
        /// Call when scene changed</summary>
        internal virtual void Destroy()
        {
            // After this, GameObject returns null, so GetFirstObjectWithTag returns before it
            // reaches the cleared cache.
            _manager = null;
            _identifier = null;
            _visualStateProvider = null;
            _animationProvider = null;
            _persistence = null;
            _tagCache = null;
            _currentAttachment = null;
            _attachmentSource = null;
        }


        public virtual void EnableAsset()
        {
            if (_identifier != null)
                _identifier.EnableAsset();
        }

        public virtual void DisableAsset(bool ignoreSfx = false)
        {
            if (_identifier != null)
                _identifier.DisableAsset(ignoreSfx);
        }

        /// <summary>
        /// Searches depth-first from the root, testing the root itself and objects inside nested
        /// scene objects; an empty tag matches any tag. Returns the first object whose name
        /// matches, or null.
        /// </summary>
        public GameObject GetChild(string name, string tag = "")
        {
            return GetChild(GameObject, name, tag);
        }

        private GameObject GetChild(GameObject go, string name, string tag)
        {
            if (go.name == name && (string.IsNullOrEmpty(tag) || go.CompareTag(tag)))
                return go;

            foreach (Transform child in go.transform)
            {
                GameObject result = GetChild(child.gameObject, name, tag);

                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Gets all children that match the requested tag.
        /// </summary>
        public GameObject[] GetChildrenWithTag(string tag)
        {
            // Collects matches from the whole subtree in depth-first order, root first, including
            // objects under nested scene objects; unlike the single lookup, nothing is cached.
            List<GameObject> result = new List<GameObject>();

            GetChildrenWithTag(GameObject, tag, result);

            return result.ToArray();
        }

        /// <summary>
        /// Gets the first object that has the requested tag.
        /// If the parent object does not match, all child objects are checked (depth-first).
        /// </summary>
        public GameObject GetFirstObjectWithTag(string tag)
        {
            if (GameObject == null)
                return null;

            GameObject result;

            // A cached null also returns here, so an object given this tag after the first lookup
            // is not found for the life of this scene object.
            if (_tagCache.ContainsKey(tag))
                return _tagCache[tag];


            result = GetFirstChildWithTag(GameObject, tag);
            _tagCache.Add(tag, result);
            return result;
        }

        /// <summary>
        /// The starting object is always tested. Children carrying their own SceneObjectIdentifier
        /// are skipped along with their subtrees, so a tag inside a nested scene object is not
        /// reported for this one.
        /// </summary>
        private GameObject GetFirstChildWithTag(GameObject obj, string tag)
        {
            GameObject result;

            if (obj.CompareTag(tag))
                return obj;

            foreach (Transform child in obj.transform)
                if (child.GetComponent<SceneObjectIdentifier>() == null)
                {
                    result = GetFirstChildWithTag(child.gameObject, tag);

                    if (result != null)
                        return result;
                }
            return null;
        }

        /// <summary>
        /// Adds obj before visiting its children, which gives depth-first pre-order.
        /// </summary>
        private void GetChildrenWithTag(GameObject obj, string tag, List<GameObject> result)
        {
            if (obj.CompareTag(tag))
                result.Add(obj);

            foreach (Transform child in obj.transform)
                GetChildrenWithTag(child.gameObject, tag, result);
        }

        public T GetComponentWithTag<T>(string tag) where T : Component
        {
            // GameObject.FindGameObjectsWithTag is Unity's static scene-wide search, so matches
            // come from the whole active scene rather than this object's hierarchy. The first
            // tagged object that has a T component wins; otherwise the result is null.
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag(tag))
            {
                Component component = obj.GetComponent(typeof(T));
                if (component != null)
                    return component as T;
            }
            return default(T);
        }

        /// <summary>
        /// With no provider and no callback, the request is dropped silently. With a callback, the
        /// caller receives Failed before the warning is logged.
        /// </summary>
        public virtual void SetVisualState(string state, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            if (_visualStateProvider != null)
            {
                _visualStateProvider.SetVisualState(state, force, onComplete);
            }
            else if (onComplete != null)
            {
                onComplete(ApplicationActionResult.Failed);
                Debug.LogWarning("VisualState provider for Asset " + _identifier.AssetId + " not found!");
            }
        }

        public virtual void PlayAnimation(string animationName, bool force, ApplicationActionCompleteCallback onComplete)
        {
            if (_animationProvider != null)
            {
                _animationProvider.PlayAnimation(animationName, force, onComplete);
            }
            else if (onComplete != null)
            {
                onComplete(ApplicationActionResult.Failed);
                Debug.LogWarning("Animation provider for Asset " + _identifier.AssetId + " not found!");
            }
        }

        /// <summary>
        /// Returns true when no animation provider exists, so a missing provider does not hold back
        /// a caller waiting on this check.
        /// </summary>
        public virtual bool CanPlayAnimation(string animationName)
        {
            return _animationProvider == null || _animationProvider.CanPlayAnimation(animationName);
        }

        public virtual void PrepareAnimation(string animationName, bool playTransitionAnimations = true)
        {
            if (_animationProvider != null)
                _animationProvider.PrepareAnimation(animationName, playTransitionAnimations);
        }

        /// <summary>
        /// Saves the flag under subObjects. When the identifier is enabled, its EnableAsset is
        /// called again so the asset is refreshed with the new flag.
        /// </summary>
        public void EnableSubObject(string objectId)
        {
            if (_persistence != null)
                _persistence.SetData<bool>("subObjects", objectId, true);

            if (_identifier.IsEnabled)
                _identifier.EnableAsset();
        }

        /// <summary>
        /// Same path as EnableSubObject with the flag set to false; the identifier is refreshed
        /// through EnableAsset as well.
        /// </summary>
        public void DisableSubObject(string objectId)
        {
            if (_persistence != null)
                _persistence.SetData<bool>("subObjects", objectId, false);

            if (_identifier.IsEnabled)
                _identifier.EnableAsset();
        }

        /// <summary>
        /// Returns false when no persistence is set, even if defaultState is true. Otherwise
        /// returns the stored flag, or defaultState when none is stored.
        /// </summary>
        internal bool IsSubObjectEnabled(string objectId, bool defaultState = false)
        {
            return _persistence != null && _persistence.GetData<bool>("subObjects", objectId, defaultState);
        }

        /// <summary>
        /// The target id is saved before the lookup, so it is kept for the next InitState even when
        /// the target is missing now. Any current attachment is released first. On a missing
        /// target, a warning is logged, onComplete receives Failed and the object stays detached.
        /// </summary>
        public void AttachTo(string targetId, float delay = 0, ApplicationActionCompleteCallback onComplete = null)
        {

            if (_persistence != null)
                _persistence.SetData("attachment", "targetId", targetId);

            Detach();

            AttachmentTargetIdentifier target = _manager.GetAttachmentTarget(targetId);
            if (target != null)
            {
                _currentAttachment = target;
                _currentAttachment.Attach(this, delay, onComplete);
            }
            else
            {
                Debug.LogWarning("[Attachment] unable to find attachment target '" + targetId + "' for Asset '" + Identifier.AssetId + "'");
                if (onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
        }

        /// <summary>
        /// Does nothing when not attached; the target is told to release this object before the
        /// reference is dropped.
        /// </summary>
        public void Detach()
        {
            if (_currentAttachment != null)
            {
                _currentAttachment.Detach(this);
                _currentAttachment = null;
            }
        }

        /// <summary>
        /// Get the Transform of the focus target. Searches for the FocusTarget tag.
        /// Returns the FocusTarget transform, if found, or else the Object's transform
        /// (if Scene object not found returns Null)
        /// </summary>
        public Transform GetFocusTransform()
        {
            GameObject target = GetFirstObjectWithTag("FocusTarget");
            if(target != null)
                return target.transform;
            if(GameObject != null)
                return GameObject.transform;
            
            return null;
        }

        /// <summary>
        /// Returns the position of the FocusTarget-tagged object, or the root position when nothing
        /// is tagged, or Vector3.zero once the scene object is gone.
        /// </summary>
        public Vector3 GetFocusPosition()
        {
            Transform target = GetFocusTransform();
            if (target != null)
                return target.position;


            //fall back to mesh center
            if (GameObject != null)
            {
                Collider collider = GameObject.GetComponentInChildren<Collider>();
                if (collider != null)
                    return collider.bounds.center;
                return GameObject.transform.position;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Root world position, or Vector3.zero after Destroy or when no identifier is set.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                if (GameObject != null)
                    return GameObject.transform.position;
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Get the Transform of the move target. Searches for the MoveTarget tag.
        /// Returns the MoveTarget transform, if found, or else the Object's transform.
        /// If Scene object not found, returns null 
        /// </summary>
        public Transform GetMoveTransform()
        {
            GameObject target = GetFirstObjectWithTag("MoveTarget");
            if (target != null)
                return target.transform;

            if (GameObject != null)
                return GameObject.transform;
            
            return null;
        }
        
        /// <summary>
        /// Uses the same lookup as GetMoveTransform but returns a position, with Vector3.zero in
        /// place of null.
        /// </summary>
        public Vector3 GetMovePosition()
        {
            GameObject target = GetFirstObjectWithTag("MoveTarget");
            if (target != null)
                return target.transform.position;

            if (GameObject != null)
                return GameObject.transform.position;

            return Vector3.zero;
        }

        /// <summary>
        /// Called by the visual state provider subscribed in the constructor, with that provider
        /// and the new state name.
        /// </summary>
        protected abstract void OnVisualStateChanged(AbstractAnimationProvider provider, string newState);
    }

    /// <summary>
    /// Scene object backed by an item asset. The asset's location decides visibility, and its
    /// stored visual state is pushed to the scene and kept in step with it.
    /// </summary>
    public class LogicSceneObjectBase : SceneObjectBase
    {
        protected GalsaNia.Game.Core.Assets.ItemAsset _asset;

        public GalsaNia.Game.Core.Assets.ItemAsset Asset
        {
            get { return _asset; }
        }

        public LogicSceneObjectBase(SceneManager manager, GalsaNia.Game.Core.Assets.ItemAsset asset, SceneObjectIdentifier identifier)
            : base(manager, identifier)
        {
            _asset = asset;
        }

        /// <summary>
        /// Enabling or disabling runs after base.InitState, so behaviours already hold the
        /// persistence. The asset's visual state is then applied with force set to true.
        /// </summary>
        internal override void InitState(string currentSceneId, GalsaNia.Game.Core.Game.PersistenceState persistence)
        {
            base.InitState(currentSceneId, persistence);

            if (IsAsssetInScene(currentSceneId))
                EnableAsset();
            else
                DisableAsset();

            SetVisualState(_asset.GetVisualState(), true);
        }

        internal override void Destroy()
        {
            // Once _asset is null, OnVisualStateChanged no longer writes to it.
            base.Destroy();
            _asset = null;
        }

        /// <summary>
        /// Copies each state change reported by the provider back into the asset.
        /// </summary>
        protected override void OnVisualStateChanged(AbstractAnimationProvider provider, string newState)
        {
            if (_asset != null)
                _asset.SetVisualState(newState);
        }

        /// <summary>
        /// Returns true if any of the identifier's position ids places the asset in the scene.
        /// Returns false when there is no identifier or no ids.
        /// </summary>
        protected bool IsAsssetInScene(string sceneId)
        {
            if (_identifier == null)
                return false;

            foreach (string id in _identifier.PositionIds)
                if (IsAssetInScene(sceneId, id))
                    return true;
            return false;
        }

        /// <summary>
        /// Checks in order. An "inactive" position matches when the asset's current scene is
        /// sceneId. "avatar" matches when the asset is the current character, whatever the scene. A
        /// party member matches in its current scene for any positionId. Otherwise positionId must
        /// be the asset's current location, and that location in the LocationPool must list
        /// sceneId. Example: location L lists scenes A and B, the asset is at L, positionId is L:
        /// sceneId B gives true and sceneId C gives false.
        /// </summary>
        protected bool IsAssetInScene(string sceneId, string positionId)
        {            
            if (_asset == null || _manager == null)
                return false;

            if (positionId == "inactive" && _asset.CurrentState.CurrentScene == sceneId)
                return true;

            if (_manager.Context.CurrentCharacter.Id == _asset.Id && positionId == "avatar")
                return true;

            if (_manager.Context.Party.IsCharacterInParty(_asset.Id) &&
                _asset.CurrentState.CurrentScene == sceneId)
                return true;

            if (_asset.CurrentState.CurrentLocation != positionId)
                return false;

            GalsaNia.Game.Core.Assets.Location location = GalsaNia.Game.Core.Assets.Pools.PoolManager.Instance.
                GetPool<GalsaNia.Game.Core.Assets.Pools.LocationPool>().GetTypedAssetById(positionId);

            if (location == null)
                return false;
            if(!location.Locations.Exists(info => info.SceneId == sceneId))
                return false;
            return true;
        }
    }

    /// <summary>
    /// Scene object without an item asset, whose enabled flag and visual state live only in its
    /// persistence data.
    /// </summary>
    public class SceneAtmoObject : SceneObjectBase
    {
        public SceneAtmoObject(SceneManager manager, SceneObjectIdentifier identifier)
            : base(manager, identifier)
        { }

        /// <summary>
        /// Restores the saved visual state, or "default" when none is stored, and then the saved
        /// enabled flag. Because the EnableAsset and DisableAsset overrides below write the flag,
        /// restoring it also saves it again.
        /// </summary>
        internal override void InitState(string currentSceneId, PersistenceState persistence)
        {
            base.InitState(currentSceneId, persistence);

            SetVisualState(persistence.GetData("visualState", "value", "default"));
            if (persistence.HasData("enabled"))
            {
                if (persistence.GetData("enabled", "value", false))
                    EnableAsset();
                else
                    DisableAsset();
            }
            else
            {
                // With no saved enabled flag, an enabled asset is refreshed so its saved sub-object
                // flags apply, and the auto-animation runs unless the identifier is disabled by default.
                if (Identifier.IsEnabled)
                    Identifier.EnableAsset();
                // The identifier is enabled directly above, bypassing this class's EnableAsset, so
                // nothing is written to persistence in this branch. Only the root object is
                // searched for the controller.
                Behaviours.AutoAnimation.AbstractAutoAnimationController autoControl = GameObject.GetComponent<Behaviours.AutoAnimation.AbstractAutoAnimationController>();
                if (autoControl != null)
                    autoControl.SetStatus(!Identifier.defaultDisabled);
            }
        }

        /// <summary>
        /// Stores the flag as the text from bool.ToString before enabling, so the next InitState
        /// can restore it.
        /// </summary>
        public override void EnableAsset()
        {
            if (_persistence != null)
                _persistence.SetData("enabled", "value", true.ToString());
            base.EnableAsset();
        }

        public override void DisableAsset(bool ignoreSfx = false)
        {
            // Mirrors EnableAsset, storing false before the identifier disables the asset.
            if (_persistence != null)
                _persistence.SetData("enabled", "value", false.ToString());
            base.DisableAsset(ignoreSfx);
        }


        /// <summary>
        /// Saves each reported state so InitState can restore it on the next scene load.
        /// </summary>
        protected override void OnVisualStateChanged(AbstractAnimationProvider provider, string newState)
        {
            if (_persistence != null)
                _persistence.SetData("visualState", "value", newState);
        }
    }
}
