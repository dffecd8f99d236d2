/*
 * Picks the scene item under the cursor for the classic camera setup. While enabled, each Update
 * casts a ray from the current camera through the cursor against two picking layers and stores the
 * nearest hit that maps to a pickable ItemAsset as the game context's MouseOverItem. GetPosition
 * uses the same ray and mask to return the world point of the first surface hit.
 */
using UnityEngine;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;

#pragma warning disable 0219

namespace GalsaNia.UnityPlugins.Game.PickingProvider
{   
    /// <summary>
    /// This is the classic ingame picking implementation.
    /// The results are optimized for the "Using classic cameras".
    /// </summary>
    public class ClassicPickingProvider : AbstractPickingProvider
    {
        bool _enabled;
        int hitLayer;
        float hitDistance;

        public ClassicPickingProvider(Picking parent, bool enabled)
            : base(parent, enabled)
        {
            // Bit n of the mask selects layer n: with the two layers at, say, 8 and 9 the mask is
            // 256 | 512 = 768. An undefined name gives -1, and 1 << -1 sets bit 31.
            hitLayer = 1 << LayerMask.NameToLayer("Asset Picking");
            hitLayer |= 1 << LayerMask.NameToLayer("Movement Picking");
            // No distance limit, so any collider along the ray can be hit.
            hitDistance = float.PositiveInfinity;

            _enabled = enabled;
        }

        /// <see cref="AbstractPickingProvider.Enable"/>
        public override void Enable()
        {
            _enabled = true;
        }

        /// <see cref="AbstractPickingProvider.Disable"/>
        public override void Disable()
        {
            _enabled = false;
            if (Parent.Context != null)
            {
                Parent.Context.MouseOverItem = null;
            }
        }

        public override void Update()
        {
            // These early returns leave MouseOverItem as it was; only Disable or a null result
            // from GetMouseOverItem clears it.
            if (!_enabled)
            {
                return;
            }
            if (Parent.Application.GameContext == null)
            {
                return;
            }
            if (Parent.Application.InputManager.CursorPosition == null || Parent.Application.InputManager.CursorPosition == null)
            {
                return;
            }
            if (Parent.Application.DebugView != null && Parent.Application.DebugView.IsClipping(Parent.Application.InputManager.CursorPosition.Value))
            {
                return;
            }

            Parent.Application.GameContext.MouseOverItem = GetMouseOverItem();
        }

        /// <summary>
        /// Determines the item which is currently under the mouse.
        /// </summary>
        /// <returns>The item which is currently under the mouse.</returns>
        ItemAsset GetMouseOverItem()
        {
            SceneCamera camera = Parent.Application.CameraManager.CurrentCamera;
            if (camera == null)
            {
                // Update assigns this null, so without a camera no item stays reported under the
                // mouse.
                return null;
            }

            if (Parent.Application.InputManager.CursorPosition == null)
            {
                return null;
            }

            ItemAsset overItem = null;

            // Starts above any real distance so the first accepted hit is always taken.
            float minDist = float.MaxValue;

            int layer = LayerMask.NameToLayer("Asset Picking");
            Ray ray = camera.Camera.ScreenPointToRay(Parent.Application.InputManager.CursorPosition.Value);
            // RaycastAll returns hits in no guaranteed order, so the loop below finds the closest
            // one itself instead of taking the first.
            RaycastHit[] hits = Physics.RaycastAll(ray, hitDistance, hitLayer);

            foreach (RaycastHit hit in hits)
            {
                SceneObjectIdentifier sceneObjectIdentifier = Parent.Application.FindComponent<SceneObjectIdentifier>(hit.collider.gameObject);
                
                if (sceneObjectIdentifier == null)
                {
                    // A collider with no identifier cannot map to an asset and is skipped.
                    continue;
                }

                ItemAsset asset = PoolManager.Instance.GetAssetById(sceneObjectIdentifier.AssetId) as ItemAsset;

                if (asset == null)
                {
                    continue;
                }

                // With an item in hand, only assets that can interact with it count.
                if (!IsPickableSceneAsset(asset, Parent.Context.HandItem))
                {
                    continue;
                }

                // The strict comparison keeps the earlier hit on equal distances. Example: a
                // non-pickable hit at 3.1 and a pickable one at 5.2 yield the item at 5.2.
                if (hit.distance < minDist)
                {
                    minDist = hit.distance;
                    overItem = asset;
                }
            }

            return overItem;
        }

        /// <see cref="AbstractPickingProvider.GetPosition"/>
        public override Vector3? GetPosition()
        {
            SceneCamera camera = Parent.Application.CameraManager.CurrentCamera;
            
            if (camera != null)
            {
                if (Parent.Application.InputManager.CursorPosition != null)
                {
                    if (Parent.Application.InputManager.CursorPosition != null)
                    {
                        int layerMask = LayerMask.NameToLayer("Asset Picking");
                        int layerMask2 = LayerMask.NameToLayer("Movement Picking");
                        Ray ray = camera.Camera.ScreenPointToRay(Parent.Application.InputManager.CursorPosition.Value);

                        RaycastHit hit;
                        // Raycast reports only the nearest collider on either layer, so the point
                        // may lie on a Movement Picking collider as well as on an asset; no hit
                        // returns null.
                        if (Physics.Raycast(ray, out hit, hitDistance, hitLayer))
                        {
                            return hit.point;
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Not needed anymore. All colliders are attached to root game object.
        /// </summary>
        /// <param name="go">Game object.</param>
        /// <returns>Game object's root identifier.</returns>
        SceneObjectIdentifier FindAssetIdentifier(GameObject go)
        {
            // Checks the object itself, then recurses up the parent chain; reaching the root
            // without an identifier returns null.
            SceneObjectIdentifier id = go.GetComponent<SceneObjectIdentifier>();
            if (id != null)
            {
                return id;
            }

            if (go.transform.parent != null)
            {
                return FindAssetIdentifier(go.transform.parent.gameObject);
            }

            return null;
        }
    }
}
