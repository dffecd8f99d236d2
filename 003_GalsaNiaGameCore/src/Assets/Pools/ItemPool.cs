using System;
using System.Xml;
using GalsaNia.Game.Core.Application;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The chapter's items: &lt;asset id="item_door" logic="sc_door"/&gt;; what they do comes from
    /// the game state.
    /// </summary>
    public class ItemPool : VisualisedAssetPool<ItemAsset>
    {
        public ItemPool(string name, Func<XmlNode, Visualisation> createVisualisation,
                        Action<Visualisation, XmlElement> serializeVisualisation)
            : base(name, createVisualisation, serializeVisualisation)
        {
        }

        protected override ItemAsset CreateAsset(XmlElement element)
        {
            return new ItemAsset();
        }
    }
}
