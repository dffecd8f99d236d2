/*
 * Drives controller-based focus selection. On each Update it reads the position and facing of the
 * avatar's focus origin and rebuilds a candidate set. The candidates come either from the active
 * hotspot view or from the scene's interactable objects, filtered by hand-item pickability plus
 * distance and angle. Whenever that set changes, it chooses which candidate has focus. The
 * candidate set and the focused item are mirrored into the ControllerPickingView, into
 * Context.MouseOverItem and into the avatar's own focus. A strong secondary-stick push moves focus
 * to a neighbour that the view chooses. Scene, shot, character and game-context changes drop the
 * candidates and the cached avatar lookups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.InGame;

namespace GalsaNia.UnityPlugins.Game.PickingProvider
{
    public class ControllerPickingProvider : AbstractPickingProvider
    {
        /// <summary>
        /// Default pick distance, used when an item's Identifier.PickingRange is not positive; it
        /// is measured as a 3D distance from the focus origin.
        /// </summary>
        private const float _focusRange = 2.5f;
        /// <summary>
        /// Default maximum angle in degrees between the avatar's flat facing and the flat direction
        /// to an item. It applies at zero distance and grows to twice this value at the edge of the
        /// range.
        /// </summary>
        private const float _focusAngle = 60f;
        /// <summary>
        /// Items at or inside this distance count as in range whatever their angle.
        /// </summary>
        private const float _ignoreAngleDist = 0.5f;

        // enabled-state
        private bool _enabled;

        // views
        private ControllerPickingView _view;

        // avatar
        private SceneCharacter _avatar;
        /// <summary>
        /// Child object tagged "ControllerPickingOrigin" whose position and rotation define where
        /// picking is measured from; while it is null, Update does nothing.
        /// </summary>
        private GameObject _avatarFocusGo;

        // items ingame
        private HashSet<LogicSceneObjectBase> _candidates;

        // items selection
        private LogicSceneObjectBase _focusItem;
        /// <summary>
        /// Most recently focused item, set by every non-null FocusItem call. UpdateFocusItem gives
        /// it focus back as soon as it is a candidate again; scene and shot changes clear it.
        /// </summary>
        private LogicSceneObjectBase _lastFocus;

        // commons
        private Vector3 _avatarPos;
        /// <summary>
        /// The origin's local up axis rotated into world space; it is treated as the facing
        /// direction.
        /// </summary>
        private Vector3 _avatarDir;
        /// <summary>
        /// Facing flattened onto the XZ plane and normalized, so that vertical tilt does not affect
        /// the angle test.
        /// </summary>
        private Vector2 _avatarDir2D;
        private Vector2 _itemDir2D;
        /// <summary>
        /// Shared scratch list. GetInteractableItems returns this same instance, so its result is
        /// only valid until the next Clear of this field.
        /// </summary>
        private List<LogicSceneObjectBase> _tempLogicSceneObjects;

        /// <summary>
        /// Subscribes to the input manager's secondary vector and, when a game context already
        /// exists, to its CurrentCharacterChanged event; the context is cast to UnityGameContext.
        /// </summary>
        public ControllerPickingProvider(Picking parent, bool enabled)
            : base(parent, enabled)
        {
            _enabled = enabled;
            _view = Parent.Application.ControllerPickingView;
            _candidates = new HashSet<LogicSceneObjectBase>();
            _avatarDir2D = new Vector2();
            _tempLogicSceneObjects = new List<LogicSceneObjectBase>();

            Parent.Application.InputManager.OnSecondaryVectorChanged += OnSecondaryVectorChanged;
            if (Parent.Application.GameContext != null)
                (Parent.Application.GameContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChanged;
        }

        #region picking activation/de-activation
        /// <summary>
        /// start controller focus-selection
        /// </summary>
        public override void Enable()
        {
            // Resolves the avatar before enabling. If no focus origin is found, Update keeps
            // returning early even though the provider is enabled.
            EnsureAvatar(false);
            _enabled = true;
        }
        /// <summary>
        /// stop controller focus-selection
        /// </summary>
        public override void Disable()
        {
            _enabled = false;
            // Besides emptying the view, this resets Context.MouseOverItem through FocusItem(null,
            // false), while leaving the avatar's own focus untouched.
            ClearCandidates();
        }
        #endregion

        /// <summary>
        /// Tears down the view state directly rather than through FocusItem, so
        /// Context.MouseOverItem and the avatar's focus are not reset here. It then moves the
        /// CurrentCharacterChanged subscription from the old context to the new one.
        /// </summary>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            _avatar = null;
            _avatarFocusGo = null;
            if (_focusItem != null)
                _view.UnfocusItem(_focusItem);
            foreach (LogicSceneObjectBase item in _candidates)
                _view.RemoveItem(item);
            _candidates.Clear();
            _focusItem = null;
            _lastFocus = null;
            _tempLogicSceneObjects.Clear();

            if (oldContext != null)
                (oldContext as UnityGameContext).CurrentCharacterChanged -= OnCurrentCharacterChanged;
            if (newContext != null)
                (newContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChanged;
        }
        /// <summary>
        /// Drops both cached lookups so that EnsureAvatar fetches the newly controlled character
        /// and its origin.
        /// </summary>
        private void OnCurrentCharacterChanged(string newCharacterId, string oldCharacterId, string targetSceneId)
        {
            _avatar = null;
            _avatarFocusGo = null;
            ClearCandidates();
            EnsureAvatar(false);
        }

        /// <summary>
        /// Empties the candidates before the scene is left; the avatar is looked up again in
        /// OnSceneChanged.
        /// </summary>
        public override void OnSceneChange(SceneChangeRequest request)
        {
            base.OnSceneChange(request);
            _avatar = null;
            ClearCandidates();
        }
        /// <summary>
        /// Once the new scene is in place, finds the avatar and its origin. Clearing _lastFocus
        /// makes the first focus in the new scene go to the nearest candidate.
        /// </summary>
        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            EnsureAvatar(false);
            ClearCandidates();
            _lastFocus = null;
        }
        /// <summary>
        /// Only while enabled: the next Update re-adds every item that qualifies, and because
        /// _lastFocus is gone, the nearest one gets focus.
        /// </summary>
        public override void OnShotChanged(SceneCamera newShot)
        {
            base.OnShotChanged(newShot);
            if (_enabled)
            {
                ClearCandidates();
                _lastFocus = null;
            }
        }

        /// <summary>
        /// Looks up only what is missing, first the avatar and then its tagged origin, and logs
        /// when either cannot be found.
        /// </summary>
        private void EnsureAvatar(bool forceRefresh = false)
        {
            // check and refresh if needed
            if (_avatar == null)
            {
                _avatar = Parent.Application.SceneManager.GetAvatarCharacter();
                if (_avatar == null)
                    Debug.Log("Unable to set Avatar for ControllerPicking!");
            }
            // Under Unity's equality a destroyed GameObject compares equal to null, so an origin
            // left over from an unloaded scene is looked up again.
            if (_avatar != null && _avatarFocusGo == null)
            {
                _avatarFocusGo = _avatar.GetFirstObjectWithTag("ControllerPickingOrigin");
                if (_avatarFocusGo == null)
                    Debug.LogWarning("Unable to find 'ControllerPickingOrigin' of Avatar!  Controller Picking wont be possible in this Scene!");
            }
        }

        private void OnSecondaryVectorChanged(Vector2 vector)
        {
            // Ignores small deflections: for example (0.5, 0.5) has a magnitude of about 0.71 and
            // does nothing, while (0.6, 0.6) is about 0.85 and moves focus.
            if (vector.magnitude > 0.8f)
            {
                // direction likely intended
                FocusDirection(vector);
            }
        }

        public override void Update()
        {
            base.Update();

            if (!_enabled || _avatarFocusGo == null)
                return;

            // Snapshots the origin's position and facing once per frame; the range, angle and
            // distance checks below all read these cached values.
            _avatarPos = _avatarFocusGo.transform.position;
            _avatarDir = _avatarFocusGo.transform.rotation * new Vector3(0, 1, 0);
            _avatarDir2D.x = _avatarDir.x;
            _avatarDir2D.y = _avatarDir.z;
            _avatarDir2D.Normalize();

            // Focus is only re-evaluated when the candidate set changed, or when stale mouse-over
            // state needs clearing.
            if (UpdateCandidates())
            {
                UpdateFocusItem();
            }
        }
        /// <summary>
        /// Returns true when any candidate was added or removed. It also returns true when nothing
        /// changed but there are no candidates while Context.MouseOverItem is still set;
        /// UpdateFocusItem then ends in FocusItem(null), which clears it.
        /// </summary>
        private bool UpdateCandidates()
        {
            bool result = false;
            bool inRange;
            HotspotView hotspotView = Parent.Application.InGameViewManager.HotspotView;

            _tempLogicSceneObjects.Clear();

            // Hotspot View!
            if (Parent.Application.InGameViewManager.HotspotView.IsActive)
            {
                // In hotspot mode, every hotspot that is pickable with the current hand item
                // becomes a candidate with no range or angle check.
                _tempLogicSceneObjects.AddRange(hotspotView.Hotspots);
                foreach (LogicSceneObjectBase item in _tempLogicSceneObjects)
                {
                    // add candidates
                    if (!_candidates.Contains(item) && IsPickableSceneAsset(item.Asset, Parent.Context.HandItem))
                    {
                        AddCandidate(item);
                        result = true;
                    }
                }

                // Iterates over a copy of the candidates because RemoveCandidate changes
                // _candidates.
                _tempLogicSceneObjects.Clear();
                _tempLogicSceneObjects.AddRange(_candidates);
                foreach (LogicSceneObjectBase item in _tempLogicSceneObjects)
                {
                    // remove candidates
                    if (!hotspotView.Hotspots.Contains(item) || !IsPickableSceneAsset(item.Asset, Parent.Context.HandItem))
                    {
                        RemoveCandidate(item);
                        result = true;
                    }
                }
            }
            else
            {
                // World mode: pickable interactables are added or removed according to
                // IsItemInRange.
                List<LogicSceneObjectBase> interactable = GetInteractableItems();
                foreach (LogicSceneObjectBase item in interactable)
                {
                    inRange = IsItemInRange(item);
                    if (inRange && !_candidates.Contains(item))
                    {
                        // add new candidate
                        AddCandidate(item);
                        result = true;
                    }
                    else if (!inRange && _candidates.Contains(item))
                    {
                        // remove candidate no longer in range
                        RemoveCandidate(item);
                        result = true;
                    }
                }
                // remove candidates that are no longer interactable or pickable
                foreach (LogicSceneObjectBase item in _candidates.Where(c => !interactable.Contains(c)).ToList())
                {
                    RemoveCandidate(item);
                    result = true;
                }
            }

            if (!result && _candidates.Count < 1 && Parent.Context.MouseOverItem != null)
                result = true;

            return result;
        }

        /// <summary>
        /// get interactable objects in scene within range
        /// </summary>
        /// <returns></returns>
        private List<LogicSceneObjectBase> GetInteractableItems()
        {
            _tempLogicSceneObjects.Clear();
            _tempLogicSceneObjects.AddRange(Parent.Application.SceneManager.GetInteractableObjects());
            // Walks backwards so that RemoveAt does not shift unvisited entries and skip one.
            for (int i = _tempLogicSceneObjects.Count() - 1; i >= 0; i--)
            {
                LogicSceneObjectBase item = _tempLogicSceneObjects[i];
                if (!IsPickableSceneAsset(item.Asset, Parent.Context.HandItem))
                    _tempLogicSceneObjects.RemoveAt(i);
            }
            return _tempLogicSceneObjects;
        }
        private bool IsItemInRange(LogicSceneObjectBase item)
        {
            // While Time.timeScale exceeds 1, every pickable item counts as in range, with
            // distance and angle skipped.
            if (Time.timeScale > 1.0f) return true;
            // Items without an asset or identifier are never in range.
            if (item.Asset == null || item.Identifier == null)
                return false;

            Vector3 itemPos = item.GetFocusPosition();
            float range = (item.Identifier.PickingRange > 0)
                ? item.Identifier.PickingRange
                : _focusRange;
            float itemDistance = (itemPos - _avatarPos).magnitude;
            if (itemDistance > range)
                return false;
            // items closer than this distance are in range regardless of angle
            float ignoreAngleDist = _ignoreAngleDist;
            if (itemDistance <= ignoreAngleDist)
                return true;

            // check angle
            _itemDir2D.x = itemPos.x - _avatarPos.x;
            _itemDir2D.y = itemPos.z - _avatarPos.z;
            _itemDir2D.Normalize();
            float focusAngle = (item.Identifier.PickingAngle > 0)
                ? item.Identifier.PickingAngle
                : _focusAngle;
            float angle = Vector2.Angle(_itemDir2D, _avatarDir2D);
            // The allowed angle widens linearly with distance. With the defaults, an item 1.25
            // away out of a range of 2.5 gives t = 0.5 and a limit of Lerp(60, 120, 0.5) = 90
            // degrees, so 80 passes and 100 fails. Because itemDistance ≤ range here, t stays
            // within 0..1.
            if (angle > Mathf.Lerp(focusAngle, focusAngle * 2f, itemDistance / range))
                    return false;
            return true;
        }

        /// <summary>
        /// Keeps the view and the candidate set in step; every add and remove goes through these
        /// two methods.
        /// </summary>
        private void AddCandidate(LogicSceneObjectBase item)
        {
            _view.AddItem(item);
            _candidates.Add(item);
        }
        /// <summary>
        /// Unfocuses the item in the view but leaves _focusItem set. UpdateFocusItem then sees that
        /// it is no longer a candidate and picks another one, or null.
        /// </summary>
        private void RemoveCandidate(LogicSceneObjectBase item)
        {
            if (_focusItem == item)
                _view.UnfocusItem(item);
            _view.RemoveItem(item);
            _candidates.Remove(item);
        }
        /// <summary>
        /// Ends with FocusItem(null, false): this resets MouseOverItem without changing the
        /// avatar's focus, and it does not touch _lastFocus.
        /// </summary>
        private void ClearCandidates()
        {
            foreach (LogicSceneObjectBase item in _candidates)
            {
                if (_focusItem == item)
                {
                    _view.UnfocusItem(item);
                    _focusItem = null;
                }
                _view.RemoveItem(item);
            }
            _candidates.Clear();
            FocusItem(null, false);
        }

        /// <summary>
        /// Selection of focused object among the current candidates
        /// </summary>
        private void UpdateFocusItem()
        {
            // The current focus stays as long as it is still a candidate.
            if (_focusItem != null && _candidates.Contains(_focusItem))
                return;
            // A previously focused item that comes back into range takes focus back before
            // distance is considered.
            if (_lastFocus != null && _candidates.Contains(_lastFocus))
            {
                FocusItem(_lastFocus);
                return;
            }

            // Otherwise the nearest candidate by 3D distance wins. Because the comparison is
            // strict, a tie keeps whichever came first in the HashSet's enumeration order; with no
            // candidates, focus becomes null.
            LogicSceneObjectBase focusItem = null;
            float focusItemDist = float.PositiveInfinity;
            float difDist;
            foreach (LogicSceneObjectBase item in _candidates)
            {
                difDist = GetItemDistance(item);
                if (difDist < focusItemDist)
                {
                    focusItem = item;
                    focusItemDist = difDist;
                }
            }
            FocusItem(focusItem);
        }
        /// <summary>
        /// The view decides which candidate lies in direction v. This needs an existing focus and
        /// at least two candidates, otherwise nothing happens.
        /// </summary>
        private void FocusDirection(Vector2 v)
        {
            if (_focusItem != null && _candidates.Count > 1)
            {
                LogicSceneObjectBase focusItem = _view.GetItem(_focusItem, v);
                if (focusItem != null)
                    FocusItem(focusItem);
            }
        }
        /// <summary>
        /// Steps focus through the view's ordering; true asks for the next item and false for the
        /// previous one.
        /// </summary>
        private void FocusNextItem()
        {
            if (_focusItem != null && _candidates.Count > 1)
            {
                LogicSceneObjectBase focusItem = _view.GetAdjacentItem(_focusItem, true);
                if (focusItem != null)
                    FocusItem(focusItem);
            }
        }
        private void FocusPreviousItem()
        {
            if (_focusItem != null && _candidates.Count > 1)
            {
                LogicSceneObjectBase focusItem = _view.GetAdjacentItem(_focusItem, false);
                if (focusItem != null)
                    FocusItem(focusItem);
            }
        }
        /// <summary>
        /// Central focus setter. It unfocuses the old item in the view, records a non-null item as
        /// _lastFocus, and updates the view, Context.MouseOverItem and, when setAvatarFocus is
        /// true, the avatar. Passing null clears all of these.
        /// </summary>
        private void FocusItem(LogicSceneObjectBase item, bool setAvatarFocus = true)
        {
            if (_focusItem != null)
                _view.UnfocusItem(_focusItem);
            _focusItem = item;
            if (item != null)
                _lastFocus = item;

            if (item != null)
            {
                _view.FocusItem(item);
                if (Parent.Context != null)
                    Parent.Context.MouseOverItem = item.Asset;
                // set focus for avatar
                if (_avatar != null && setAvatarFocus)
                    _avatar.Focus(item, false);
            }
            else
            {
                if (Parent.Context != null)
                    Parent.Context.MouseOverItem = null;
                // reset focus for avatar
                if (_avatar != null && setAvatarFocus)
                    _avatar.Unfocus();
            }
        }

        /// <summary>
        /// Measuring the actual distance of the focusable item to the player character
        /// </summary>
        private float GetItemDistance(LogicSceneObjectBase item)
        {
            Vector3 itemPos = item.GetFocusPosition();
            return (itemPos - _avatarPos).magnitude;
        }
    }
}
