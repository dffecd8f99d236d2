using UnityEngine;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.PickingProvider
{
    /// <summary>
    /// Defines objects which provide picking implementations.
    /// </summary>
    public abstract class AbstractPickingProvider
    {
        private Picking _parent;
        
        /// <summary>
        /// Gets parent component.
        /// </summary>
        protected Picking Parent { get { return _parent; } }

        /// <summary>
        /// Constructs a new AbstractPickingProvider.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="enabled">If activated or not.</param>
        public AbstractPickingProvider(Picking parent, bool enabled)
        {
            // The enabled flag is not stored here; subclasses keep their own.
            _parent = parent;
        }

        /// <summary>
        /// Called while picking is enabled.
        /// </summary>
        public abstract void Enable();

        /// <summary>
        /// Called while picking is disabled.
        /// </summary>
        public abstract void Disable();

        public virtual void Update()
        {}

        /// <summary>
        /// Gets the position in world of the give screen.
        /// </summary>
        /// <returns>The position in world of the give screen.</returns>
        public virtual Vector3? GetPosition()
        {
            return null;
        }

        /// <summary>
        /// Called when a scene is about to change.
        /// </summary>
        /// <param name="request">The scene change request.</param>
        public virtual void OnSceneChange(SceneChangeRequest request)
        {}

        /// <summary>
        /// Called when a scene changed.
        /// </summary>
        /// <param name="request">The scene change request.</param>
        public virtual void OnSceneChanged(SceneChangeRequest request)
        {}

        /// <summary>
        /// Called when the game context changed.
        /// </summary>
        /// <param name="oldContext">The old game context.</param>
        /// <param name="newContext">The new game context.</param>
        /// <param name="oldControl">The old game control.</param>
        /// <param name="newControl">The new game control.</param>
        public virtual void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {}

        /// <summary>
        /// Called when the shot changed.
        /// </summary>
        /// <param name="newShot">The new shot.</param>
        public virtual void OnShotChanged(SceneCamera newShot)
        {}

        /// <summary>
        /// Determines whether the specified asset is a valid pickable game asset.
        /// </summary>
        /// <param name="asset">The asset picked.</param>
        /// <param name="handItem">The item currently in the hand.</param>
        /// <returns>True if the specified asset is a valid pickable game asset.</returns>
        protected bool IsPickableSceneAsset(ItemAsset asset, ItemAsset handItem)
        {
            // Is the asset pickable?
            if (!asset.IsPickable())
            {
                return false;
            }

            // Does the player have the needed item to interact?
            if (handItem != null)
            {
                if (!asset.Logic.CanInteractWith(handItem))
                {
                    return false;
                }
            }

            // Special handling for characters in party that are not current in present scene
            if (Parent.Context.Party.IsCharacterInParty(asset.Id))
            {
                // A party member in the inactive location is pickable only when it was left in the
                // current scene.
                if (asset.CurrentState.CurrentLocation == "inactive")
                {
                    if (asset.CurrentState.CurrentScene == Parent.Application.GameContext.GameState.GetCurrentSceneId())
                    {
                        return true;
                    }
                }
            }

            // Is the asset on this location/shot?
            Location location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(asset.CurrentState.CurrentLocation);
            // An asset whose location is unknown is never pickable.
            if (location == null)
            {
                return false;
            }
            string sceneId = Parent.Application.GameContext.GameState.GetCurrentSceneId();
            string shot = Parent.Application.GameContext.GameState.GetCurrentShot();
            
            // Looks for an entry of the location that matches the current scene and shot.
            for (int i = 0; i < location.Locations.Count; ++i)
            {
                if (location.Locations[i].SceneId == sceneId && location.Locations[i].Shot == shot)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
