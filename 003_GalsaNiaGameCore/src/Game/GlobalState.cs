using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// The global flags of a game, kept as flag elements of one "global" element.
    /// </summary>
    public class GlobalState
    {
        private readonly XmlElement _node;

        public GlobalState()
            : this(null)
        {
        }

        /// <summary>
        /// Works on the given element; null starts an empty state of its own.
        /// </summary>
        public GlobalState(XmlElement node)
        {
            if (node == null)
            {
                XmlDocument doc = new XmlDocument();
                node = doc.CreateElement("global");
                doc.AppendChild(node);
            }
            _node = node;
        }

        internal XmlElement Node
        {
            get { return _node; }
        }

        public bool HasFlag(string flag)
        {
            return GetFlagNode(flag) != null;
        }

        public void AddFlag(string flag)
        {
            if (!HasFlag(flag))
            {
                XmlElement e = _node.OwnerDocument.CreateElement("flag");
                e.SetAttribute("id", flag);
                _node.AppendChild(e);
            }
        }

        public void RemoveFlag(string flag)
        {
            XmlElement e = GetFlagNode(flag);
            if (e != null)
            {
                _node.RemoveChild(e);
            }
        }

        /// <summary>
        /// A copy that later changes of this state do not touch.
        /// </summary>
        public GlobalState Export()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.ImportNode(_node, true));
            return new GlobalState(doc.DocumentElement);
        }

        private XmlElement GetFlagNode(string flag)
        {
            foreach (XmlNode n in _node.ChildNodes)
            {
                XmlElement e = n as XmlElement;
                if (e != null && e.Name == "flag" && e.GetAttribute("id") == flag)
                {
                    return e;
                }
            }
            return null;
        }
    }
}
