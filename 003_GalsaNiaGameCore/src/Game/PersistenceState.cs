/*
 * Stores typed key/value data as attributes on the child elements of one XML element. Each child
 * is found by a "type" string and each attribute by a key, which defaults to "value". Reads return
 * the caller's default when the child or attribute is missing. Writes create the child on first
 * use, so every change goes straight into the owning XmlDocument. The generic overloads write with
 * ToString and read back through Parse.
 */
using System;
using System.Xml;

namespace GalsaNia.Game.Core.Game
{
    public class PersistenceState
    {
        private XmlElement dataNode;
        
        public PersistenceState(XmlElement node)
        {
            dataNode = node;
        }

        public bool HasData(string type)
        {
            return dataNode.SelectSingleNode(type) != null;
        }

        public string GetData(string type, string key = "value", string defaultValue = null)
        {
            XmlElement e = dataNode.SelectSingleNode(type) as XmlElement;

            if (e != null && e.HasAttribute(key))
            {
                return e.GetAttribute(key);
            }

            return defaultValue;
        }

        /// <summary>
        /// Parsing happens only when the attribute exists, so a bad value throws instead of falling
        /// back to the default; for example, value="5" read with GetData&lt;int&gt; gives 5, while
        /// value="abc" throws.
        /// </summary>
        public T GetData<T>(string type, string key = "value", T defaultValue = default(T))
            where T : IComparable
        {
            XmlElement e = dataNode.SelectSingleNode(type) as XmlElement;

            if (e != null && e.HasAttribute(key))
            {
                return Parse<T>(e.GetAttribute(key));
            }

            return defaultValue;
        }

        public void SetData(string type, string key = "value", string value = "")
        {
            XmlElement e = dataNode.SelectSingleNode(type) as XmlElement;
            if (e == null)
            {
                // The lookup treats type as an XPath expression, but CreateElement needs it to be
                // a plain element name; only the first matching child is ever updated.
                dataNode.AppendChild(e = dataNode.OwnerDocument.CreateElement(type));
            }
            e.SetAttribute(key, value);
        }

        public void SetData<T>(string type, string key = "value", T value = default(T))
            where T : IComparable
        {
            XmlElement e = dataNode.SelectSingleNode(type) as XmlElement;
            if (e == null)
            {
                dataNode.AppendChild(e = dataNode.OwnerDocument.CreateElement(type));
            }
            // Stored with ToString(), which must round-trip through Parse<T>; an enum written this
            // way yields its name, which Parse accepts as well as an integer.
            e.SetAttribute(key, value.ToString());
        }

        public void ClearData(string type)
        {
            // Only the first matching child is removed; any duplicate children with the same name
            // stay in place.
            XmlElement e = dataNode.SelectSingleNode(type) as XmlElement;

            if (e != null)
            {
                dataNode.RemoveChild(e);
            }
        }

        private T Parse<T>(string value)
        {
            // Enums are read either by member name or as their underlying number, e.g. "2" becomes
            // the member with value 2.
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), value);
            }
            else
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
