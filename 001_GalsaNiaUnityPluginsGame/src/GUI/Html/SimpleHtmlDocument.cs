/*
 * Parses a small HTML subset into a flat list of child nodes. HtmlContainer keeps an ordered list
 * without duplicates and sets each child's Parent. load splits the markup on angle brackets so tag
 * contents and text alternate. Paragraphs and numbered headlines are built from a tag, its text
 * and a matching closing tag, and images from a single tag.
 */
using System;
using System.Collections.Generic;
using DrateVik.TextBox;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    internal class HtmlContainer
    {

        #region children

        private List<HtmlNode> _children;

        public IEnumerable<HtmlNode> Children { get { return _children; } }

        public void AddChild(HtmlNode child)
        {
            // The list is created on the first AddChild, so Children is null until then.
            if (_children == null) _children = new List<HtmlNode>();
            if (!_children.Contains(child))
            {
                _children.Add(child);
                // Setting Parent detaches the child from any previous container.
                child.Parent = this;
            }
        }

        public void RemoveChild(HtmlNode child)
        {
            if (_children.Contains(child))
            {
                _children.Remove(child);
                child.Parent = null;
            }
        }

        #endregion

    }

    internal class SimpleHtmlDocument : HtmlContainer
    {

        #region public members

        public const string HTML_TAG_PARAGRAPH = "p";

        public const string HTML_TAG_HEADLINE = "h";

        public const string HTML_TAG_IMAGE = "img";

        /// <param name="doc">the original html document</param>

        public void load(string doc)
        {
            // For example, "<h2 id=t>Hi</h2>" gives the tokens "h2 id=t", "Hi" and "/h2";
            // whitespace between tags stays a token, matches no branch and is skipped.
            string[] tokens = doc.Split(SPLIT_CHARS, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                string tag = tokens[i];
                string tagname = tag.Split(' ')[0].ToLower();
                // Tags are matched by prefix, so any tag name starting with p is read as a
                // paragraph.
                if (tagname.StartsWith(HTML_TAG_PARAGRAPH))
                {
                    AddChild(new Paragaph(GetAttributes(tag), tokens[++i]));
                    // A closing tag that does not match ends parsing; nodes added so far are kept.
                    if (!tokens[++i].ToLower().Equals("/" + tagname))
                    {
                        break;
                    }
                }
                else if (tagname.StartsWith(HTML_TAG_HEADLINE) && (tag[1] >= '0' && tag[1] <= '9'))
                {
                    int type = -1;
                    // If the level does not parse, the text token is not consumed, so it is
                    // compared with the closing tag and parsing normally stops.
                    if (int.TryParse(tagname.Substring(1, tagname.Length - 1), out type))
                    {
                        AddChild(new Headline(GetAttributes(tag), tokens[++i], type));
                    }
                    if (!tokens[++i].ToLower().Equals("/" + tagname))
                    {
                        break;
                    }
                }
                else if (tagname.StartsWith(HTML_TAG_IMAGE))
                {
                    AddChild(new Image(GetAttributes(tag)));
                }
            }
        }

        #endregion

        #region private members

        private static char[] SPLIT_CHARS = new char[] { '<', '>' };

        private static Dictionary<string, string> GetAttributes(string node)
        {
            // A trailing "/" marks a self-closing tag and is not part of the last attribute.
            string[] nodeAttributes = (node.EndsWith("/") ? node.Remove(node.Length - 1) : node).TrimEnd().Split(' ');
            if (nodeAttributes.Length > 1)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                int c = 1;
                while (c < nodeAttributes.Length)
                {
                    // For example, src="a.png" gives key src and value a.png. A word without '='
                    // throws IndexOutOfRangeException, a repeated name throws ArgumentException
                    // from Dictionary.Add, and only the part between the first and second '=' is
                    // kept.
                    string[] attribute = nodeAttributes[c].Split('=');
                    attributes.Add(attribute[0], attribute[1].Replace("\"", ""));
                    c++;
                }

                return attributes;
            }
            else
            {
                // A tag without attributes gets null rather than an empty dictionary.
                return null;
            }
        }

        #endregion

    }
}
