using System;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Event data naming one asset.
    /// </summary>
    public class AssetEventArgs : EventArgs
    {
        public Asset Asset { get; private set; }

        public AssetEventArgs(Asset asset)
        {
            Asset = asset;
        }
    }
}
