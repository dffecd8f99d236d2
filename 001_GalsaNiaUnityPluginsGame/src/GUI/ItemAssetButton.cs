/*
 * Holds a reference to an ItemAsset on a Button, set through SetItemAsset and read back through
 * the ItemAsset property. When the button's resources are destroyed, the reference is dropped
 * after the base cleanup.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public  class ItemAssetButton : Button, IGuiItemAsset
    {
        private ItemAsset _item;
        public ItemAssetButton(string name) :base(name)
        {
        }

        public void SetItemAsset(ItemAsset item)
        {
            _item = item;
        }

        public ItemAsset ItemAsset
        {
            get
            {
                return _item;
            }
        }

        protected override void DestroyResouces(ResourceManager resources)
        {
            base.DestroyResouces(resources);
            // Clearing the reference means the property returns null once the button is destroyed.
            _item = null;
        }


    }
}
