/*
 * Makes bare Minigame assets; AssetPool.FromXml sets the id and binds the logic after CreateAsset,
 * and the two delegates go to the visualised base pool.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Application;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The chapter's minigames: &lt;asset id="mg_nim" logic="sc_nim"/&gt;.
    /// </summary>
    public class MinigamePool : VisualisedAssetPool<Minigame>
    {
        public MinigamePool(string name, Func<XmlNode, Visualisation> createVisualisation,
                            Action<Visualisation, XmlElement> serializeVisualisation)
            : base(name, createVisualisation, serializeVisualisation)
        {
        }

        protected override Minigame CreateAsset(XmlElement element)
        {
            return new Minigame();
        }
    }
}
