/*
 * A spawn point with a fixed position and rotation and no target, taken either from values or from
 * text.
 */
using System.Xml;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    public class ManualSpanPoint : ISpawnPoint
    {
        public ManualSpanPoint(Vector3 position, Quaternion rotation)
        {
            _position = position;
            _rotation = rotation;
        }

        public ManualSpanPoint(XmlElement positionNode)
        {
            Parse(positionNode.GetAttribute("position"), positionNode.GetAttribute("rotation"));
        }

        public ManualSpanPoint(string position, string rotation)
        {
            Parse(position, rotation);
        }

        /// <summary>
        /// Expects space-separated numbers, "x y z" for the position and "x y z w" for the
        /// quaternion, such as "1 2.5 -3" and "0 0 0 1". Single.Parse uses the current culture's
        /// number format. The quaternion is stored as given, without normalizing.
        /// </summary>
        protected void Parse(string position, string rotation)
        {
            var posList = position.Split(' ');
            _position = new Vector3();
            _position.x = System.Single.Parse(posList[0]);
            _position.y = System.Single.Parse(posList[1]);
            _position.z = System.Single.Parse(posList[2]);            

            var rotList = rotation.Split(' ');
            _rotation = new Quaternion();
            _rotation.x = System.Single.Parse(rotList[0]);
            _rotation.y = System.Single.Parse(rotList[1]);
            _rotation.z = System.Single.Parse(rotList[2]);
            _rotation.w = System.Single.Parse(rotList[3]);
        }

        private Vector3 _position;
        private Quaternion _rotation;

        public Vector3 Position { get { return _position; } }
        public Quaternion Rotation { get { return _rotation; } }

        /// <summary>
        /// Always null, so this spawn point gives no facing target.
        /// </summary>
        public Vector3? Target
        {
            get { return null; }
        }
    }
}
