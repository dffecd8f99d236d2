/*
 * Reads and changes one achievement's entry in the game state through its element, so each change
 * goes straight into the state document.
 */
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// The progress towards one achievement, kept in the game state: a count and a set of flags.
    /// </summary>
    public class AchievementState
    {
        private readonly XmlElement _node;

        public AchievementState(XmlElement node)
        {
            _node = node;
        }

        public string Id
        {
            get { return _node.GetAttribute("id"); }
        }

        public int GetCount()
        {
            int count;
            // A missing or non-numeric count reads as 0, so the first Increment writes 1.
            return int.TryParse(_node.GetAttribute("count"), out count) ? count : 0;
        }

        public IEnumerable<string> GetFlags()
        {
            List<string> flags = new List<string>();
            foreach (XmlElement e in _node.SelectNodes("flag"))
            {
                flags.Add(e.GetAttribute("id"));
            }
            return flags;
        }

        internal void Increment()
        {
            _node.SetAttribute("count", (GetCount() + 1).ToString());
        }

        internal void AddFlag(string flag)
        {
            // GetEntry adds a flag element only when none has that id yet, so repeated flags are
            // kept once.
            GameState.GetEntry(_node, "flag", flag);
        }
    }
}
