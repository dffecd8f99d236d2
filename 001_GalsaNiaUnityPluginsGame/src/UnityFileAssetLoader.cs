/*
 * Reads assets from files under a base directory, each addressed as
 * basePath/category/id.extension, with xml as the default extension. Text assets come back as
 * readers or writers. XML assets are parsed into an XmlDocument with external resolution turned
 * off, and GetAssets parses every top-level .xml file in a category folder while dropping files
 * that fail to parse. Saving, backing up and deleting throw NotImplementedException.
 */
using System;
using GalsaNia.Game.Core;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace GalsaNia.UnityPlugins.Game
{
	public class UnityFileAssetLoader : AbstractAssetLoader
	{
		private string _basePath;
		public UnityFileAssetLoader(string basePath)
		{
			_basePath = basePath;
		}
		public override string GetFilePath(){
			return _basePath;
		}
		public override TextWriter CreateTextAsset(string category, string id, string extension="xml"){
			var assetpath = this.CombinePath(
				_basePath,
				category,
				id+"."+extension
			);
			// File.CreateText creates or overwrites the file and throws if the category directory
			// is missing; the caller owns the writer and must dispose it.
			return File.CreateText(assetpath);
		}
		public override TextReader GetTextAsset(string category, string id, string extension="xml"){
			var assetpath = this.CombinePath(
				_basePath,
				category,
				id+"."+extension
			);
			if(File.Exists(assetpath)){
				return File.OpenText(assetpath);
			}
			// A missing file returns null instead of throwing, so callers must check before
			// reading.
			return null;
		}
		internal bool HasAssetStream(string category, string id, string extension="xml"){
			return File.Exists(this.GetAssetFilename(category, id, extension));
		}
		internal string GetAssetFilename(string category, string id, string extension="xml"){
			return this.CombinePath(
				_basePath,
				category,
				id+"."+extension
			);
		}
        public override XmlDocument GetAsset(string category, string id, string extension = "xml", XmlDocument doc = null) {
            var assetpath = CombinePath(
                _basePath,
                category,
                id + "." + extension
            );
            if (File.Exists(assetpath)) {
                // A caller-supplied doc is loaded in place, which lets an existing XmlDocument
                // instance be reused.
                return OpenXml(assetpath, doc);
            }
            // A missing file is logged and returns null, and a file that exists but fails to parse
            // also returns null through OpenXml.
            Debug.Log("File does not exist: " + assetpath);
            return null;
		}
		public override List<XmlDocument> GetAssets(string category){
			var result = new List<XmlDocument>();
			var category_path = CombinePath(
				_basePath,
				category
			);
			if(Directory.Exists(category_path)){
				var directory = new DirectoryInfo(category_path);
				// Only the top directory is searched and only for *.xml, even when other methods
				// use a different extension.
				foreach(var file in directory.GetFiles("*.xml", SearchOption.TopDirectoryOnly)){
					var xml = OpenXml(file.FullName);
					if(xml!=null){
						result.Add(xml);							
					}
				}
			}
			return result;
		}
        
		
		
		private XmlDocument OpenXml(string filename, XmlDocument doc = null){
			if (doc == null)
                doc = new XmlDocument();
			// With XmlResolver set to null, the parser does not fetch external DTDs or entities
			// that the file refers to.
			doc.XmlResolver = null;

			using(var reader = File.OpenText(filename)){
				try{
					doc.Load(reader);
				}catch(Exception){
					// Any load error yields null instead of an exception, so GetAssets can simply
					// skip the file.
					doc = null;
				}
				finally{
					reader.Close();
				}
			}
			return doc;
		}
		
		public override void SaveAsset(XmlDocument doc, string category, string id, string extension = "xml"){
			throw new NotImplementedException("SaveAssets is not allowed in Unity Engine!");
		}
		public override void SaveBackupAsset(XmlDocument doc, string category, string id){
			throw new NotImplementedException("SaveBackupAsset is not allowed in Unity Engine!");
		}
		public override void DeleteAsset(string category, string id, string extension = "xml"){
			throw new NotImplementedException("DeleteAsset is not allowed in Unity Engine!");
		}

		/// <summary>
		/// Folds the tokens left to right with Path.Combine, starting from an empty string. For
		/// example, "Data", "npc", "bob.xml" gives Data/npc/bob.xml with the platform separator,
		/// and a rooted token discards everything before it.
		/// </summary>
		private string CombinePath(params string[] tokens){
			string result = "";
			foreach(var token in tokens)
				result = Path.Combine(result, token);
			return result;
		}
	}
}
