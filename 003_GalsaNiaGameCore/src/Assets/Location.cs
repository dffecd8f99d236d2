using System.Collections.Generic;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A position that items and characters can be at, seen in the scenes and shots it lists.
    /// </summary>
    public class Location : Asset
    {
        public List<LocationInfo> Locations { get; private set; }

        public Location()
        {
            Locations = new List<LocationInfo>();
        }

        public bool HasLocation(string sceneId, string shot)
        {
            return Locations.Exists(info => info.SceneId == sceneId && info.Shot == shot);
        }
    }
}
