using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The tasks, e.g. a minigame's settings read from its logic's properties:
    /// &lt;asset id="tasks_mg_nim" logic="sc_mg_nim"/&gt;.
    /// </summary>
    public class TaskPool : AssetPool<Asset>
    {
        public TaskPool(string name)
            : base(name)
        {
        }

        protected override Asset CreateAsset(XmlElement element)
        {
            return new Asset();
        }
    }
}
