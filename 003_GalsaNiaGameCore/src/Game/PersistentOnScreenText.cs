namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A text that stays on screen, at x, y, until it is removed.
    /// </summary>
    public struct PersistentOnScreenText
    {
        public string assetId;
        public float x;
        public float y;
    }
}
