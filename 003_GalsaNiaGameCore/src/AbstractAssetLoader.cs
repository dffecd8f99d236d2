/*
 * Declares the file access a concrete loader must supply: text and XML assets addressed by
 * category, id and an extension that defaults to xml. Assets can be read singly or all of a
 * category, then saved, backed up and deleted.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GalsaNia.Game.Core
{
    /// <summary>
    /// Reads and writes a chapter's asset files, found by category, id and extension.
    /// </summary>
    public abstract class AbstractAssetLoader
    {
        public abstract string GetFilePath();
        public abstract TextWriter CreateTextAsset(string category, string id, string extension = "xml");
        public abstract TextReader GetTextAsset(string category, string id, string extension = "xml");
        /// <summary>
        /// Only the signatures are fixed here; path layout and the result for a missing asset are
        /// up to each subclass.
        /// </summary>
        public abstract XmlDocument GetAsset(string category, string id, string extension = "xml", XmlDocument doc = null);
        public abstract List<XmlDocument> GetAssets(string category);
        public abstract void SaveAsset(XmlDocument doc, string category, string id, string extension = "xml");
        public abstract void SaveBackupAsset(XmlDocument doc, string category, string id);
        public abstract void DeleteAsset(string category, string id, string extension = "xml");
    }
}
