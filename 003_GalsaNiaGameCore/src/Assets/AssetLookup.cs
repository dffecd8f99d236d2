namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Finds a loaded asset by its id, or null.
    /// </summary>
    public delegate Asset AssetLookup(string assetId);
}
