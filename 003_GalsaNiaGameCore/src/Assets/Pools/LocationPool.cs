/*
 * Reads each asset element's location children into a Location, one scene-and-shot pair per child,
 * and answers which positions touch a given scene. The base pool calls CreateAsset while it reads
 * assets, and GetAssetsAtScene later scans the lists built there.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The positions items and characters can be at:
    /// &lt;asset id="pos_door"&gt;&lt;location scene="scene_street" shot="default"/&gt;&lt;/asset&gt;.
    /// </summary>
    public class LocationPool : AssetPool<Location>
    {
        public LocationPool(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The positions that lie in the scene, in any shot.
        /// </summary>
        public List<Location> GetAssetsAtScene(string sceneId)
        {
            List<Location> result = new List<Location>();
            foreach (Location location in GetTypedAssets())
            {
                // A position listed in several scenes matches each of them, and one with no
                // location children matches none.
                if (location.Locations.Exists(info => info.SceneId == sceneId))
                {
                    result.Add(location);
                }
            }
            return result;
        }

        protected override Location CreateAsset(XmlElement element)
        {
            Location location = new Location();
            // Only direct children named location are read; other children are ignored.
            foreach (XmlElement child in element.SelectNodes("location"))
            {
                LocationInfo info = new LocationInfo();
                info.SceneId = child.GetAttribute("scene");
                info.Shot = child.GetAttribute("shot");
                location.Locations.Add(info);
            }
            return location;
        }
    }
}
