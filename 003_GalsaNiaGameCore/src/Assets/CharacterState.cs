using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The saved state of one character: an item's state, plus its navigation flags per scene
    /// and the ids of the items it carries.
    /// </summary>
    public class CharacterState : ItemState
    {
        public CharacterState(XmlElement node)
            : base(node)
        {
        }

        /// <summary>
        /// 1 for a scene without flags of its own.
        /// </summary>
        public int GetNavigationFlags(string sceneId)
        {
            XmlElement e = _node.SelectSingleNode(string.Format("navigation[@scene='{0}']", sceneId)) as XmlElement;
            int flags;
            return e != null && int.TryParse(e.GetAttribute("flags"), out flags) ? flags : 1;
        }

        internal IEnumerable<string> ItemIds
        {
            get
            {
                List<string> ids = new List<string>();
                foreach (XmlElement e in _node.SelectNodes("item"))
                {
                    ids.Add(e.GetAttribute("id"));
                }
                return ids;
            }
        }

        internal bool HasItem(string itemId)
        {
            return GameState.FindEntry(_node, "item", itemId) != null;
        }

        internal void AddItem(string itemId)
        {
            GameState.GetEntry(_node, "item", itemId);
        }

        internal void RemoveItem(string itemId)
        {
            GameState.RemoveEntry(_node, "item", itemId);
        }
    }
}
