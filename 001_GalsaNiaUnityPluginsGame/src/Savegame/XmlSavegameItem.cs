/*
 * A savegame kept as an XML document with a root element named "savegame". Metadata such as
 * version, type, episode-complete and targeted episode are stored as attributes on the root. Name,
 * episode, chapter, creation time and play time are stored as child elements that are created on
 * first write. The game state is stored as an imported element. An item can be built empty,
 * wrapped around an existing document, or parsed from bytes, and GetData serializes the whole
 * document back to bytes.
 */
using System;
using System.IO;
using UnityEngine;
using GalsaNia.Game.Core.Util;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
    public class XmlSavegameItem : AbstractSavegameItem
    {
        private XmlHelper xml;

        public XmlDocument Document
        {
            get { return xml.Document; }
        }

        /// <summary>
        /// New empty savegame with no filename.
        /// </summary>
        public XmlSavegameItem()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("savegame");
            doc.AppendChild(root);
            xml = new XmlHelper(root);
        }
        public XmlSavegameItem(string filename)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("savegame");
            doc.AppendChild(root);
            xml = new XmlHelper(root);
            Filename = filename;
        }
        /// <summary>
        /// Uses the given document in place and throws if it has no top-level "savegame" element.
        /// </summary>
        public XmlSavegameItem(XmlDocument doc, string filename)
        {
            XmlElement root = doc.SelectSingleNode("savegame") as XmlElement;
            if (root == null)
            {
                throw new Exception("Invalid Savegame structure");
            }
            xml = new XmlHelper(root);
            Filename = filename;
        }
        /// <summary>
        /// Parses raw bytes; XmlDocument.Load throws on malformed XML.
        /// </summary>
        public XmlSavegameItem(byte[] data, string filename)
        {
            Debug.Log("createing xml doc!");
            XmlDocument doc = new XmlDocument();
            // A null resolver means external DTDs and entities are not fetched while loading.
            doc.XmlResolver = null;
            Debug.Log("create stream");
            using (MemoryStream ms = new MemoryStream(data, false))
            {
                Debug.Log("loading stream");
                doc.Load(ms);
                ms.Close();
            }
            Debug.Log("create xml helper!");
            xml = new XmlHelper(doc.SelectSingleNode("savegame") as XmlElement);
            Debug.Log("setting filename!");
            Filename = filename;
        }

        public override string Version
        {
            get { return xml.GetAttribute("version"); }
            set { xml.SetAttribute("version", value); }
        }
        public override SavegameType Type
        {
            get { return xml.GetAttribute<SavegameType>("type"); }
            set { xml.SetAttribute("type", value); }
        }

        public override bool EpisodeCompleteSavegame
        {
            get { return xml.GetAttribute<bool>("episodeComplete"); }
            set { xml.SetAttribute("episodeComplete", value); }
        }

        public override string TargetedEpisode
        {
            get { return xml.GetAttribute("targetedEpisode"); }
            set { xml.SetAttribute("targetedEpisode", value); }
        }

        /// <summary>
        /// A missing "name" element reads as an empty string; the setter creates the element when
        /// it is first written. Episode and Chapter below follow the same pattern.
        /// </summary>
        public override string Name
        {
            get
            {
                XmlHelper node = xml.GetChildNode("name");
                if (node == null)
                    return "";
                return node.GetText();
            }
            set
            {
                XmlHelper node = xml.GetOrCreateChildNode("name");
                node.SetText(value);
            }
        }
        public override string Episode
        {
            get
            {
                XmlHelper node = xml.GetChildNode("episode");
                if (node == null)
                    return "";
                return node.GetText();
            }
            set
            {
                XmlHelper node = xml.GetOrCreateChildNode("episode");
                node.SetText(value);
            }
        }
        public override string Chapter
        {
            get
            {
                XmlHelper node = xml.GetChildNode("chapter");
                if (node == null)
                    return "";
                return node.GetText();
            }
            set
            {
                XmlHelper node = xml.GetOrCreateChildNode("chapter");
                node.SetText(value);
            }
        }
        /// <summary>
        /// A missing element reads as the default DateTime value.
        /// </summary>
        public override DateTime CreationDateTime
        {
            get
            {
                XmlHelper node = xml.GetChildNode("creationdatetime");
                if (node == null)
                    return new DateTime();
                return node.GetDateTime();
            }
            set
            {
                XmlHelper node = xml.GetOrCreateChildNode("creationdatetime");
                node.SetDateTime(value);
            }
        }
        /// <summary>
        /// A missing element reads as a zero TimeSpan.
        /// </summary>
        public override TimeSpan TimePlayed
        {
            get
            {
                XmlHelper node = xml.GetChildNode("timeplayed");
                if (node == null)
                    return new TimeSpan();
                return node.GetTimeSpan();
            }
            set
            {
                XmlHelper node = xml.GetOrCreateChildNode("timeplayed");
                node.SetTimeSpan(value);
            }
        }
        public override XmlElement Gamestate
        {
            get
            {
                return xml.GetElement("gamestate");
            }
            set
            {
                // Removing the existing "gamestate" element before importing keeps this setter
                // from leaving two of them.
                XmlElement oldState = xml.GetElement("gamestate");
                if (oldState != null)
                    oldState.ParentNode.RemoveChild(oldState);
                xml.ImportElement(value);
            }
        }

        /// <summary>
        /// Writes the whole document, including any changes made through the properties, to a byte
        /// array.
        /// </summary>
        public override byte[] GetData()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Document.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
