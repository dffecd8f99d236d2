using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The assets of one kind, read from the pool's file (&lt;name&gt;.csv, &lt;name&gt;.xml or the
    /// folder &lt;name&gt;/) of the chapter and of the common data. A chapter asset wins over a
    /// common one with the same id.
    /// </summary>
    public abstract class BaseAssetPool
    {
        private readonly List<Asset> _assets = new List<Asset>();
        private readonly Dictionary<string, Asset> _assetsById = new Dictionary<string, Asset>();
        private readonly Dictionary<Asset, StateChartInstance> _logicInstances = new Dictionary<Asset, StateChartInstance>();

        protected BaseAssetPool(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The file name of the pool, without extension.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Reads the pool's CSV form; false when the pool has none, so the XML form is read instead.
        /// </summary>
        public virtual bool FromCsv(TextReader reader, bool global)
        {
            return false;
        }

        /// <summary>
        /// Reads one &lt;asset&gt; element; a null node is skipped.
        /// </summary>
        public abstract void FromXml(XmlNode node, AbstractAssetLoader loader, bool global);

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public Asset GetAssetById(string id)
        {
            Asset asset;
            if (id == null || !_assetsById.TryGetValue(id, out asset))
            {
                return null;
            }
            return asset;
        }

        public bool HasAsset(string id)
        {
            return id != null && _assetsById.ContainsKey(id);
        }

        /// <summary>
        /// The assets in the order they were read.
        /// </summary>
        public Asset[] GetAssets()
        {
            return _assets.ToArray();
        }

        /// <summary>
        /// The assets that have logic, each with the state chart instance that runs it.
        /// </summary>
        internal IEnumerable<KeyValuePair<Asset, StateChartInstance>> GetLogicEntries()
        {
            return new List<KeyValuePair<Asset, StateChartInstance>>(_logicInstances);
        }

        internal void Clear()
        {
            _assets.Clear();
            _assetsById.Clear();
            _logicInstances.Clear();
        }

        /// <summary>
        /// Adds the asset, or replaces the one with its id; a global asset does not replace a
        /// chapter asset. An asset taken gets a logic without receiver until BindLogic binds one.
        /// False when the asset was not taken.
        /// </summary>
        protected bool AddAsset(Asset asset, bool global)
        {
            if (string.IsNullOrEmpty(asset.Id))
            {
                GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "pool '" + Name + "': asset without id left out");
                return false;
            }
            Asset old;
            if (_assetsById.TryGetValue(asset.Id, out old))
            {
                if (global)
                {
                    return false;
                }
                _assets[_assets.IndexOf(old)] = asset;
                _logicInstances.Remove(old);
            }
            else
            {
                _assets.Add(asset);
            }
            _assetsById[asset.Id] = asset;
            asset.Logic = new AssetLogic(asset, null);
            return true;
        }

        /// <summary>
        /// Gives the asset the state chart its element names in the "logic" attribute: events sent
        /// to the asset's logic go to that chart's instance.
        /// </summary>
        protected void BindLogic(Asset asset, XmlNode node)
        {
            XmlElement element = node as XmlElement;
            string chartId = element == null ? "" : element.GetAttribute("logic");
            if (chartId.Length == 0)
            {
                return;
            }
            StateChartInstance instance = StateChartPool.GetInstance(chartId);
            if (instance == null)
            {
                GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "asset '" + asset.Id + "': no state chart '" + chartId + "'");
                return;
            }
            asset.Logic = new AssetLogic(asset, (eventName, data) => instance.Send(eventName, data));
            _logicInstances[asset] = instance;
        }
    }
}
