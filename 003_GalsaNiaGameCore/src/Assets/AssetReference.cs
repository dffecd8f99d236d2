namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// An asset named by its id and found when it is asked for.
    /// </summary>
    public class AssetReference
    {
        public string AssetId { get; private set; }

        public AssetReference(string assetId)
        {
            AssetId = assetId;
        }

        public Asset ReferencedAsset
        {
            get { return Asset.Find(AssetId); }
        }
    }
}
