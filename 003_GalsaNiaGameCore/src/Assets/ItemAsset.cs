using System;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// An item of the chapter; what it is and does now comes from its state in the current game
    /// state.
    /// </summary>
    public class ItemAsset : Asset
    {
        public EventUtil<EventHandler> VisualStateChanged = new EventUtil<EventHandler>();

        /// <summary>
        /// Null until BindState has run.
        /// </summary>
        public ItemState CurrentState { get; protected set; }

        public InteractionMode InteractionMode
        {
            get { return CurrentState.InteractionMode; }
        }

        /// <summary>
        /// Takes this item's state from the given game state; the asset pools call it whenever
        /// their current game state changes.
        /// </summary>
        public virtual void BindState(GameState state)
        {
            CurrentState = state.GetItemState(Id);
        }

        public bool IsPickable()
        {
            return InteractionMode != InteractionMode.None;
        }

        public string GetVisualState()
        {
            return CurrentState.VisualState;
        }

        /// <summary>
        /// Raises VisualStateChanged only when the state differs from the current one.
        /// </summary>
        public void SetVisualState(string state)
        {
            if (CurrentState.VisualState != state)
            {
                CurrentState.VisualState = state;
                VisualStateChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when the current state has an interaction for the given item.
        /// </summary>
        public bool CanBeUsedWith(ItemAsset item)
        {
            return item != null && CurrentState.GetInteractionSequenceId(item.Id) != ItemState.NoInteraction;
        }

        /// <summary>
        /// The state's mouse-over text; null while an item is in the hand that cannot be used on
        /// this one, or when the text is not found.
        /// </summary>
        public TextAsset GetCurrentMouseOverText(ItemAsset handItem)
        {
            if (handItem != null && !CanBeUsedWith(handItem))
            {
                return null;
            }
            return Find(CurrentState.MouseOverTextId) as TextAsset;
        }
    }
}
