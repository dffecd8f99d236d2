using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// A pool whose assets are all of one type, one asset per &lt;asset id="..."&gt; element; an
    /// element with a "logic" attribute gets that state chart as its logic.
    /// </summary>
    public abstract class AssetPool<T> : BaseAssetPool where T : Asset
    {
        protected AssetPool(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public T GetTypedAssetById(string id)
        {
            return GetAssetById(id) as T;
        }

        public T[] GetTypedAssets()
        {
            List<T> result = new List<T>();
            foreach (Asset asset in GetAssets())
            {
                result.Add((T)asset);
            }
            return result.ToArray();
        }

        public override void FromXml(XmlNode node, AbstractAssetLoader loader, bool global)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                return;
            }
            T asset = CreateAsset(element);
            asset.Id = element.GetAttribute("id");
            if (AddAsset(asset, global))
            {
                BindLogic(asset, element);
                OnAssetRead(asset, element);
            }
        }

        /// <summary>
        /// The asset with what the element says beyond its id and logic.
        /// </summary>
        protected abstract T CreateAsset(XmlElement element);

        /// <summary>
        /// Called for each asset taken into the pool.
        /// </summary>
        protected virtual void OnAssetRead(T asset, XmlElement element)
        {
        }
    }
}
