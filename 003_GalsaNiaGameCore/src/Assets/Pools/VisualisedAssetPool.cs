using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Application;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// A pool of assets that are seen in the game: each asset's &lt;visualisation&gt; child is handed
    /// to the engine's factory and its result kept with the pool.
    /// </summary>
    public abstract class VisualisedAssetPool<T> : AssetPool<T> where T : Asset
    {
        private readonly Func<XmlNode, Visualisation> _createVisualisation;
        private readonly Dictionary<string, Visualisation> _visualisations = new Dictionary<string, Visualisation>();

        /// <summary>
        /// The serializer is for writing pools back, which the game never does; it is not kept.
        /// </summary>
        protected VisualisedAssetPool(string name, Func<XmlNode, Visualisation> createVisualisation,
                                      Action<Visualisation, XmlElement> serializeVisualisation)
            : base(name)
        {
            _createVisualisation = createVisualisation;
        }

        protected override void OnAssetRead(T asset, XmlElement element)
        {
            XmlNode node = element.SelectSingleNode("visualisation");
            if (node != null && _createVisualisation != null)
            {
                _visualisations[asset.Id] = _createVisualisation(node);
            }
        }
    }
}
