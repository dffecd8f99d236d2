/*
 * Node types of the parsed document. HtmlNode holds an attribute dictionary, a text value and a
 * parent container, and Headline, Paragaph and Image differ only in what their constructors store.
 * HtmlContainer.AddChild and RemoveChild own membership and keep Parent in step with the list; the
 * constructor only records the parent.
 */
using System.Collections.Generic;
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal class HtmlNode : HtmlContainer
    {

        #region public members

        public Dictionary<string, string> Attributes { get { return _attributes; } }

        public string Value { get { return _value; } }

        public HtmlContainer Parent
        {
            get { return _parent; }
            // Assigning a new parent removes the node from the old one but does not add it to the
            // new one. RemoveChild sets Parent to null in turn, which re-enters this setter; the
            // nested RemoveChild finds the node already gone and stops.
            set
            {
                if (_parent != value)
                {
                    if (_parent != null) _parent.RemoveChild(this);
                    _parent = value;
                }
            }
        }

        public string Id
        {
            get
            {
                // Attributes are null for tags that have none, so both checks are needed; the
                // result is null when there is no id.
                if (_attributes != null && _attributes.ContainsKey("id")) return _attributes["id"];
                return null;
            }
        }

        #endregion

        #region private members

        protected Dictionary<string, string> _attributes;
        protected string _value;

        private HtmlContainer _parent;

        #endregion

        #region constructors

        public HtmlNode(Dictionary<string, string> attributes, HtmlNode parent)
        {
            _attributes = attributes;
            Parent = parent;
        }

        #endregion

        #region public methods

        public override string ToString()
        {
            if (_attributes != null)
            {
                string attribs = "";
                bool first = true;
                foreach (KeyValuePair<string, string> pair in _attributes)
                {
                    attribs += string.Format("{0}{1}={2}", first ? "" : ",", pair.Key, pair.Value);
                    first = false;
                }
                // For example, a node with id=a and size=2 prints its type name, a colon and its
                // text, then [id=a,size=2] on a new line.
                return string.Format("{0}:{1}\n[{2}]", base.GetType(), this.Value, attribs);
            }
            else
            {
                return string.Format("{0}:{1}", base.GetType(), this.Value);
            }
        }

        #endregion

    }

    internal class Headline : HtmlNode
    {

        #region private members

        /// <summary>
        /// Level taken from the tag name, for example 2 for h2.
        /// </summary>
        private int _type = -1;

        #endregion

        #region constructors

        public Headline(Dictionary<string, string> attributes, string value, int type, HtmlNode parent = null) : base(attributes, parent)
        {
            _value = value;
            _type = type;
        }

        #endregion

    }

    internal class Paragaph : HtmlNode
    {

        #region constructors

        public Paragaph(Dictionary<string, string> attributes, string value, HtmlNode parent = null) : base(attributes, parent)
        {
            _value = value;
        }

        #endregion

    }

    internal class Image : HtmlNode
    {

        #region constructors

        public Image(Dictionary<string, string> attributes, HtmlNode parent = null) : base(attributes, parent)
        {
            _attributes = attributes;
        }

        #endregion

    }
}
