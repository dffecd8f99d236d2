/*
 * Tracks scene objects that can be picked with a controller, keeping one ControllerFocusItem per
 * LogicSceneObjectBase in a dictionary and drawing each at its object's focus position on the GUI
 * screen. Callers add, focus, unfocus and remove items and ask for neighbours in a direction.
 * OnUpdate re-projects every item into an inset safe-frame rectangle each frame, and OnLateUpdate
 * destroys items whose own Update reports they are finished. All items are destroyed when the game
 * context or scene changes, and the current context's HandItemChanged event makes every item
 * refresh its interaction mode. Init must run before any other member, since it creates the
 * dictionary and the shared sprites and icons.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.View
{

    /// <summary>
    /// A view for items that can be focused and selected using the controller.
    /// </summary>
    [ApplicationComponents.RequireApplicationComponent(typeof(GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem))]
    public class ControllerPickingView : AbstractApplicationComponent
    {
        /// <summary>
        /// Created hidden in Init and exposed read-only; nothing in this class makes it visible.
        /// </summary>
        private GuiSprite _basePickingSprite;
        public GuiSprite BasePickingSprite
        {
            get { return _basePickingSprite; }
        }

        private GuiSprite _baseMainActionSprite;
        public GuiSprite BaseMainActionSprite
        {
            get { return _baseMainActionSprite; }
        }

        private GuiSprite _baseSecondayActionSprite;
        public GuiSprite BaseSecondaryActionSprite
        {
            get { return _baseSecondayActionSprite; }
        }

        /// <summary>
        /// Created in Init and kept wobbling: each time its "wobble" effect ends,
        /// PickingContainerOnEffectDone starts it again.
        /// </summary>
        private Container _pickingContainer;
        public Container PickingContainer
        {
            get { return _pickingContainer; }
        }

        /// <summary>
        /// Icon per interaction mode, filled in Init; DEFAULT is the fallback used by
        /// GetInteractionIcon.
        /// </summary>
        private Dictionary<InteractionMode, Texture> _interactionIcons;
        private Texture _secondayActionIcon;

        /// <summary>
        /// One focus item per scene object; the key is the object whose focus position drives the
        /// item's screen position.
        /// </summary>
        private Dictionary<LogicSceneObjectBase, ControllerFocusItem> _items;
        public IEnumerable<LogicSceneObjectBase> Items
        {
            get { return _items.Keys; }
        }

        public ControllerPickingView(AbstractGameApplication application)
            : base(application)
        {
        }

        /// <summary>
        /// Initializes the gui elements.
        /// </summary>
        public override void Init()
        {
            _items = new Dictionary<LogicSceneObjectBase, ControllerFocusItem>();

            _basePickingSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("ControllerPicking/PickingSprite", Application.GuiSystem.Screen);
            _basePickingSprite.Visible = false;

            _baseMainActionSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("ControllerPicking/MainActionSprite", Application.GuiSystem.Screen);
            _baseMainActionSprite.Visible = false;
            // Each action sprite takes its atlas from the input icon of its own button.
            _baseMainActionSprite.TextureAtlas = Application.ResourceManager.GetInputIcon(InputAction.MainAction);

            _baseSecondayActionSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("ControllerPicking/SecondaryActionSprite", Application.GuiSystem.Screen);
            _baseSecondayActionSprite.Visible = false;
            _baseSecondayActionSprite.TextureAtlas = Application.ResourceManager.GetInputIcon(InputAction.SecondaryAction);

            _pickingContainer = Application.GuiElementFactory.Create<Container>("ControllerPickingContainer", Application.GuiSystem.Screen);
            _pickingContainer.OnEffectDone += PickingContainerOnEffectDone;
            _pickingContainer.StartEffect("wobble");

            _interactionIcons = new Dictionary<InteractionMode, Texture>();
            _interactionIcons.Add(InteractionMode.HAND_EXAMINE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Examine"));
            _interactionIcons.Add(InteractionMode.HAND_TAKE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Take"));
            _interactionIcons.Add(InteractionMode.HAND_USE_ITEM, Application.ResourceManager.GetGuiTexture("ControllerPicking/Use"));
            _interactionIcons.Add(InteractionMode.KANYE_TALK, Application.ResourceManager.GetGuiTexture("ControllerPicking/Talk"));
            _interactionIcons.Add(InteractionMode.VOID_LEAVE, Application.ResourceManager.GetGuiTexture("ControllerPicking/Leave"));
            // DEFAULT uses the same texture path as HAND_USE_ITEM, so unmapped modes and the
            // held-item case show the Use icon.
            _interactionIcons.Add(InteractionMode.DEFAULT, Application.ResourceManager.GetGuiTexture("ControllerPicking/Use"));
            _secondayActionIcon = Application.ResourceManager.GetInputIcon(InputAction.SecondaryAction);
            base.Init();
        }

        /// <summary>
        /// Clears all items when the game chaged context.
        /// </summary>
        /// <param name="oldContext"> The old context.</param>
        /// <param name="newContext"> The new context.</param>
        /// <param name="oldControl"> The old controller.</param>
        /// <param name="newControl"> The new controller.</param>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Clear all active focus items
            foreach (var focusItem in _items.Values)
            {
                // Focus items are destroyed before the map is cleared, so none stays on screen for
                // objects of the previous context.
                focusItem.Destroy();
            }
            _items.Clear();

            // The handler moves from the old context to the new one, so hand-item changes are
            // heard only from the current context; either context may be null.
            if (oldContext != null)
            {
                oldContext.HandItemChanged -= OnHandItemChanged;
            }

            if (newContext != null)
            {
                newContext.HandItemChanged += OnHandItemChanged;
            }

        }

        public override void OnLateUpdate()
        {
            base.OnLateUpdate();
            // Finished items are collected first and removed after the loop, because a Dictionary
            // cannot be changed while it is being enumerated.
            Queue<LogicSceneObjectBase> deleteQueue = new Queue<LogicSceneObjectBase>();
            foreach (var focusItem in _items.Values)
            {
                // Update returning false marks the focus item as done; it is then destroyed and
                // dropped from the map.
                if (!focusItem.Update())
                {
                    deleteQueue.Enqueue(focusItem.Item);
                }
            }
            while (deleteQueue.Count > 0)
            {
                var itemToClear = deleteQueue.Dequeue();
                var item = _items[itemToClear];
                item.Destroy();
                _items.Remove(itemToClear);
            }
        }

        /// <summary>
        /// Adding an object that is already tracked reuses its focus item and only calls Show again
        /// at the object's current projected position.
        /// </summary>
        public void AddItem(LogicSceneObjectBase item)
        {
            if (!_items.ContainsKey(item))
            {
                _items.Add(item, new ControllerFocusItem(this, item));
            }
            var guiScreenPosition = Application.GuiSystem.WorldToScreenPosition(item.GetFocusPosition());
            _items[item].Show(guiScreenPosition);
        }

        private void OnHandItemChanged(GameContext sender, GameContext.ItemChangedEventArgs e)
        {
            // Every item recomputes its interaction mode, since the icon chosen by
            // GetInteractionIcon depends on whether a hand item is held.
            foreach (var item in _items.Values)
            {
                item.UpdateInteractionMode();
            }
        }

        /// <summary>
        /// Removes all items when the scene changes.
        /// </summary>
        /// <param name="request">The current sceneChange request.</param>
        public override void OnSceneChange(SceneChangeRequest request)
        {
            base.OnSceneChange(request);

            foreach (var focusItem in _items.Values)
            {
                focusItem.Destroy();
            }
            _items.Clear();
        }

        /// <summary>
        /// Updates all items screen position.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            foreach (var item in _items)
            {
                var position = Application.GuiSystem.WorldToScreenPosition(item.Key.GetFocusPosition());
                // Clamping keeps each item inside the rectangle from GetSafeFrameRect, so an
                // object near or beyond the screen edge still shows its item at the border.
                position = Utilities.Clamp(position, GetSafeFrameRect());
                item.Value.SetGuiPosition(position);
            }
        }

        /// <summary>
        /// Shrinks the safe frame by 80 on the left and top, 80 on the right (160 off the width)
        /// and 110 at the bottom (190 off the height); a 1920 by 1080 frame at the origin becomes x
        /// 80, y 80, width 1760, height 890.
        /// </summary>
        private Rect GetSafeFrameRect()
        {
            var safeFrameRect = Application.GuiSystem.SafeFrame.ScreenRect;
            safeFrameRect.x += 80;
            safeFrameRect.y += 80;
            safeFrameRect.height -= 190;
            safeFrameRect.width -= 160;
            return safeFrameRect;
        }

        /// <summary>
        /// Focuses the specified item.
        /// </summary>
        /// <param name="item"> The item.</param>
        public void FocusItem(LogicSceneObjectBase item)
        {
            // Objects that are not tracked are ignored.
            if (_items.ContainsKey(item))
            {
                _items[item].Focus();
            }
        }

        /// <summary>
        /// Unfocuses the specified item.
        /// </summary>
        /// <param name="item"> The item.</param>
        public void UnfocusItem(LogicSceneObjectBase item)
        {
            // Unfocusing happens only for a focused item that is neither being removed nor still
            // showing.
            if (_items.ContainsKey(item) && _items[item].IsFocused && !_items[item].IsRemoving && !_items[item].IsShowing)
            {
                _items[item].Unfocus();
            }
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item"> The item.</param>
        public void RemoveItem(LogicSceneObjectBase item)
        {
            // A removal already in progress is not restarted; the item leaves the map later, once
            // its Update returns false in OnLateUpdate.
            if (_items.ContainsKey(item) && !_items[item].IsRemoving)
            {
                _items[item].Remove();
            }
        }

        /// <summary>
        /// Returns the item which is next to the specified item, in the specified direction.
        /// </summary>
        /// <param name="currentItem"> The item.</param>
        /// <param name="direction"> The direction.</param>
        /// <returns> Returns the item which is next to the specified item, in the specified direction.</returns>
        public LogicSceneObjectBase GetItem(LogicSceneObjectBase currentItem, Vector2 direction)
        {
            if (!_items.ContainsKey(currentItem))
            {
                return null;
            }

            // The offset below is current minus candidate, which reverses its sign; negating x
            // restores it so a positive direction.x picks candidates with larger x, while a
            // positive direction.y favours candidates with smaller y.
            direction.x *= -1;
            ControllerFocusItem item1 = _items[currentItem];
            float maxAngle = 0f;
            LogicSceneObjectBase nextLogicItem = null;
            foreach (var item in _items)
            {
                // Items being shown or removed are not navigation targets.
                if (item.Value != item1 && !item.Value.IsRemoving && !item.Value.IsShowing)
                {
                    Vector3 point = item1.Position - item.Value.Position;
                    // The score is the cosine between direction and offset divided by the square
                    // root of the distance: straight ahead at 100 scores 0.1 and at 400 scores
                    // 0.05, while 45 degrees off at 25 scores about 0.707 / 5 = 0.141, so a near
                    // item slightly off-axis can win.
                    float angle = Vector2.Dot(direction, point.normalized) / Mathf.Sqrt(point.magnitude);
                    // Only candidates within 90 degrees of the direction count; if none do, null
                    // is returned.
                    if (angle > 0f && angle > maxAngle)
                    {
                        maxAngle = angle;
                        nextLogicItem = item.Key;
                    }
                }
            }
            return nextLogicItem;
        }

        /// <summary>
        /// Returns the item which is next to the specified item horizontally, in the specified direction.
        /// </summary>
        /// <param name="item"> The item.</param>
        /// <param name="next"> The direction.</param>
        /// <returns> Returns the item which is next to the specified item, in the specified direction.</returns>
        public LogicSceneObjectBase GetAdjacentItem(LogicSceneObjectBase item, bool next)
        {
            // The item must already be tracked, or the indexer throws KeyNotFoundException; unlike
            // GetItem, all other items are considered, including those showing or removing.
            var item1 = _items[item];
            LogicSceneObjectBase nextLogicItem = null;
            var maxAngle = float.PositiveInfinity;
            foreach (var item2 in _items)
            {
                if (item2.Value != item1)
                {
                    // The distance is the x offset toward the requested side (right when next is
                    // true); the smallest positive one wins, so items at the same x are never
                    // chosen, and on a tie the first one enumerated is kept.
                    float distance = next ? item2.Value.Position.x - item1.Position.x : item1.Position.x - item2.Value.Position.x;
                    if (distance > 0 && distance < maxAngle)
                    {
                        maxAngle = distance;
                        nextLogicItem = item2.Key;
                    }
                }
            }
            return nextLogicItem;
        }

        internal Texture GetInteractionIcon(InteractionMode interactionMode)
        {
            // Holding a hand item overrides the mode and gives the DEFAULT icon.
            if (Context.HandItem != null)
            {
                return _interactionIcons[InteractionMode.DEFAULT];
            }

            if (_interactionIcons.ContainsKey(interactionMode))
            {
                return _interactionIcons[interactionMode];
            }

            return _interactionIcons[InteractionMode.DEFAULT];
        }

        /// <summary>
        /// Exposes the GUI system's frame time inside the assembly.
        /// </summary>
        internal float DeltaTime
        {
            get { return Application.GuiSystem.DeltaTime; }
        }

        private void PickingContainerOnEffectDone(object sender, GalsaNia.Game.Core.Util.EventArguments.ItemEventArgs<string> args)
        {
            // Only the wobble effect is restarted, which loops it for as long as the view exists;
            // other finished effects are ignored.
            if (args.Value == "wobble")
            {
                _pickingContainer.StartEffect("wobble");
            }
        }
    }
}
