using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Turns the player's clicks on items into events for the items' logic: "item.Examine",
    /// "item.UsedBy" with the id of the item in the hand, or "item." plus the item's
    /// interaction mode.
    /// </summary>
    public class BaseGameControl : GameComponent
    {
        public BaseGameControl(GameContext context)
            : base(context)
        {
        }

        public virtual bool MayInteract()
        {
            return true;
        }

        /// <summary>
        /// With an empty hand an item of the inventory goes into the hand; otherwise the item
        /// under the mouse is used.
        /// </summary>
        public void UseCurrentItem()
        {
            ItemAsset item = Context.MouseOverItem;
            if (item == null)
            {
                return;
            }
            if (Context.HandItem == null && Context.Inventory.Contains(item))
            {
                SetHandItem(item);
            }
            else
            {
                UseUtem(item);
            }
        }

        /// <summary>
        /// The item in the hand is used on the item and leaves the hand; with an empty hand the
        /// item's own interaction runs.
        /// </summary>
        public virtual void UseUtem(ItemAsset item)
        {
            ItemAsset handItem = Context.HandItem;
            if (handItem != null)
            {
                SetHandItem(null);
                Context.SendToLogic(item.GetLogic(), "item." + InteractionMode.UsedBy, handItem.Id);
            }
            else
            {
                Context.SendToLogic(item.GetLogic(), "item." + item.InteractionMode, null);
            }
        }

        public void ExamineCurrentItem()
        {
            if (Context.MouseOverItem != null)
            {
                ExamineItem(Context.MouseOverItem);
            }
        }

        public void ExamineItem(ItemAsset item)
        {
            Context.SendToLogic(item.GetLogic(), "item." + InteractionMode.Examine, null);
        }

        public void SetHandItem(ItemAsset item)
        {
            Context.HandItem = item;
        }
    }
}
