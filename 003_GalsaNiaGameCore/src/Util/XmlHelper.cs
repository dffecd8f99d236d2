/*
 * Wraps one XmlElement so that callers can walk and edit a document through chained helpers. Each
 * navigation method returns a new wrapper around the element it finds or creates, and every
 * wrapper of the same document edits the same nodes. Typed attribute access goes through Format
 * when writing and Parse when reading, so a value round-trips as long as both sides use the same
 * T. Dates and time spans are kept in inner text rather than in attributes. The parameterless
 * constructor wraps nothing, so FromString must run before any member other than Document and
 * Elelemt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GalsaNia.Game.Core.Util
{
    /// <summary>
    /// Reads and writes one XML element: attributes, a "value" attribute, inner text and child
    /// elements found by XPath. Values are written and parsed with the invariant culture, enums
    /// by name.
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Null until a constructor or FromString sets it. Only Document checks for null; the other
        /// members throw NullReferenceException on an empty helper.
        /// </summary>
        private XmlElement _element;

        public XmlHelper()
        {
        }

        public XmlHelper(XmlElement element)
        {
            _element = element;
        }

        public XmlElement Elelemt
        {
            get { return _element; }
        }

        public XmlDocument Document
        {
            get { return _element == null ? null : _element.OwnerDocument; }
        }

        /// <summary>
        /// Replaces the wrapped element with the root of the given markup.
        /// </summary>
        public void FromString(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch the external DTDs or entities that the
            // markup refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            _element = doc.DocumentElement;
        }

        public bool HasChildNode(string path)
        {
            // SelectSingleNode may match an attribute or a text node, but only an element counts
            // here, so "@id" gives false even when that attribute exists.
            return _element.SelectSingleNode(path) is XmlElement;
        }

        /// <summary>
        /// Null when no element matches the path.
        /// </summary>
        public XmlHelper GetChildNode(string path)
        {
            XmlElement child = GetElement(path);
            return child == null ? null : new XmlHelper(child);
        }

        public IEnumerable<XmlHelper> GetChildNodes(string path)
        {
            List<XmlHelper> result = new List<XmlHelper>();
            foreach (XmlNode node in _element.SelectNodes(path))
            {
                // XPath may also select attributes or text nodes; they are skipped so that every
                // wrapper holds an element.
                if (node is XmlElement)
                {
                    result.Add(new XmlHelper((XmlElement)node));
                }
            }
            return result;
        }

        public XmlHelper GetOrCreateChildNode(string name)
        {
            // The name serves both as an XPath for the lookup and as the new element's name, so it
            // must be a plain element name; for "a/b", CreateElement throws XmlException.
            XmlHelper child = GetChildNode(name);
            return child ?? CreateChildNode(name);
        }

        public XmlHelper CreateChildNode(string name)
        {
            XmlElement child = _element.OwnerDocument.CreateElement(name);
            _element.AppendChild(child);
            return new XmlHelper(child);
        }

        public XmlElement GetElement(string path)
        {
            return _element.SelectSingleNode(path) as XmlElement;
        }

        /// <summary>
        /// Removes every child element of that name.
        /// </summary>
        public void DestoyElement(string name)
        {
            // All matches are gathered before any removal, so removing nodes does not disturb the
            // node list being walked.
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (XmlNode node in _element.SelectNodes(name))
            {
                nodes.Add(node);
            }
            // RemoveChild throws ArgumentException for a node that is not a direct child, so the
            // path may match direct children only.
            nodes.ForEach(node => _element.RemoveChild(node));
        }

        /// <summary>
        /// Appends a deep copy of an element of any document as a child.
        /// </summary>
        public void ImportElement(XmlElement element)
        {
            // ImportNode copies the element into this document first, because a node owned by
            // another document cannot be appended directly.
            _element.AppendChild(_element.OwnerDocument.ImportNode(element, true));
        }

        /// <summary>
        /// An empty string when the attribute is missing.
        /// </summary>
        public string GetAttribute(string name)
        {
            return _element.GetAttribute(name);
        }

        /// <summary>
        /// The type's default when the attribute is missing.
        /// </summary>
        public T GetAttribute<T>(string name)
        {
            return GetAttribute(name, default(T));
        }

        public T GetAttribute<T>(string name, T defaultValue)
        {
            // A missing attribute gives the default, but an empty one still goes to Parse: ""
            // throws FormatException for int and gives "" for string.
            if (!_element.HasAttribute(name))
            {
                return defaultValue;
            }
            return Parse<T>(_element.GetAttribute(name));
        }

        public void SetAttribute(string name, object value)
        {
            // Null is written as an empty attribute rather than removing it, so HasAttribute stays
            // true and a later GetAttribute<int> reaches Parse instead of the default.
            _element.SetAttribute(name, Format(value));
        }

        public string GetValue()
        {
            return GetAttribute("value");
        }

        public T GetValue<T>()
        {
            return GetAttribute<T>("value");
        }

        public void SetValue(object value)
        {
            SetAttribute("value", value);
        }

        public string GetText()
        {
            return _element.InnerText;
        }

        public void SetText(string text)
        {
            _element.InnerText = text;
        }

        public DateTime GetDateTime()
        {
            // RoundtripKind keeps the Kind that the "o" format of SetDateTime writes: a trailing Z
            // reads back as Utc, an offset as Local, and no suffix as Unspecified.
            return DateTime.Parse(GetText(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public void SetDateTime(DateTime value)
        {
            SetText(value.ToString("o", CultureInfo.InvariantCulture));
        }

        public TimeSpan GetTimeSpan()
        {
            return TimeSpan.Parse(GetText(), CultureInfo.InvariantCulture);
        }

        public void SetTimeSpan(TimeSpan value)
        {
            // The "c" format writes one day and 90 minutes as 1.01:30:00, which GetTimeSpan parses
            // back exactly.
            SetText(value.ToString("c", CultureInfo.InvariantCulture));
        }

        private static string Format(object value)
        {
            // With the invariant culture, 1.5 is written as "1.5" and true as "True", and an enum
            // value is written as its name, which Parse reads back.
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static T Parse<T>(string value)
        {
            if (typeof(T).IsEnum)
            {
                // Enum.Parse is case-sensitive here and also accepts a number or comma-joined
                // names; an unknown name throws ArgumentException.
                return (T)Enum.Parse(typeof(T), value);
            }
            // ChangeType cannot target Nullable types, so GetAttribute<int?> throws
            // InvalidCastException once the attribute is present.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
