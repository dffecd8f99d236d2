namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// One scene and shot where a location lies.
    /// </summary>
    public class LocationInfo
    {
        public string SceneId { get; set; }
        public string Shot { get; set; }
    }
}
