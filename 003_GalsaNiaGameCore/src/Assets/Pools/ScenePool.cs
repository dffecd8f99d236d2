/*
 * Makes bare Scene assets, since a scene element carries nothing beyond the id and logic that
 * AssetPool.FromXml handles after CreateAsset; the delegates pass to the visualised base pool.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Application;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The chapter's scenes: &lt;asset id="scene_street" logic="sc_street"/&gt;.
    /// </summary>
    public class ScenePool : VisualisedAssetPool<Scene>
    {
        public ScenePool(string name, Func<XmlNode, Visualisation> createVisualisation,
                         Action<Visualisation, XmlElement> serializeVisualisation)
            : base(name, createVisualisation, serializeVisualisation)
        {
        }

        protected override Scene CreateAsset(XmlElement element)
        {
            return new Scene();
        }
    }
}
