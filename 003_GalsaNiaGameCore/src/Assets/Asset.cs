namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Anything of a chapter's content that is found by its id.
    /// </summary>
    public class Asset
    {
        /// <summary>
        /// Finds the chapter's assets by id; the asset pools set it once they are loaded.
        /// </summary>
        public static AssetLookup Lookup { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// The asset's state chart side; a pooled asset without logic has one without receiver.
        /// </summary>
        public AssetLogic Logic { get; set; }

        public AssetLogic GetLogic()
        {
            return Logic;
        }

        /// <summary>
        /// Null for an empty or unknown id, and while no lookup is set.
        /// </summary>
        public static Asset Find(string id)
        {
            AssetLookup lookup = Lookup;
            if (lookup == null || string.IsNullOrEmpty(id))
            {
                return null;
            }
            return lookup(id);
        }
    }
}
