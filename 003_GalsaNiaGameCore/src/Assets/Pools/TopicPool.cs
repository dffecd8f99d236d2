using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The dialog topics: &lt;asset id="topic_weather" logic="sc_weather"/&gt;.
    /// </summary>
    public class TopicPool : AssetPool<Asset>
    {
        public TopicPool(string name)
            : base(name)
        {
        }

        protected override Asset CreateAsset(XmlElement element)
        {
            return new Asset();
        }
    }
}
