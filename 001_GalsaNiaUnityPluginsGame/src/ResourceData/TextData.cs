using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using LumenWorks.Framework.IO.Csv;
using System.IO;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using TextAsset = GalsaNia.Game.Core.Assets.TextAsset;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
/// <summary>
/// Looks up translated strings from layered tables: chapter first, then base language, then
/// language names.
/// </summary>
public class TextData
{
	private ResourceManager _mgr;
	private Dictionary<string, string> _langsTable;
	private Dictionary<string, string> _baseTable;
	private Dictionary<string, string> _chapterTable;
	private string _currentLang;
	private string _currentEpisode;
	private string _currentChapter;
	
	public TextData (ResourceManager mgr)
	{
		_mgr = mgr;
		_langsTable = new Dictionary<string, string>();
		_baseTable = new Dictionary<string, string>();
		_chapterTable = new Dictionary<string, string>();
	}
	
	public void InitLangsTable (string[] langs)
	{
		foreach (string lang in langs)
		{
			string filename = PathUtil.CombinePath(new string[]{PathUtil.GetLangBasePath (), lang, "info.txt"});
			if (File.Exists(filename))
			{
				using (StreamReader sr = new StreamReader (filename))
				{
					string text = sr.ReadLine();
    	        	// Add throws if a language appears twice in langs.
    	        	_langsTable.Add("lang_"+lang, text);
    	    	}
    	    }
		}
	}
        
	public void SetLanguage (string lang)
	{
		_currentLang = lang;
		// The chapter table is also path-dependent on the language, so both tables are reloaded.
		UpdateBaseTable();
		UpdateChapterTable();
	}
	
	public void SetChapter (string episode,string chapter)
	{
		_currentEpisode = episode;
		_currentChapter = chapter;
		UpdateChapterTable();
	}
        
	private void UpdateBaseTable ()
	{
		_baseTable = ParseLoca(PathUtil.CombinePath(new string[]{PathUtil.GetLangBasePath(), _currentLang, "loca.csv"}));
	}
	
	private void UpdateChapterTable ()
	{
		_chapterTable = ParseLoca (PathUtil.CombinePath( new string[]{	PathUtil.GetEpisodeLangPath (_currentEpisode), 
																	_currentLang, 
																	"text",
																	_currentChapter + ".csv" 
																}));
	}
	
	
	
	private Dictionary<string, string> ParseLoca (string filename)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		// A missing file gives an empty table instead of an error, so lookups fall through to
		// later layers.
		if (File.Exists(filename))
		{
			using (StreamReader sr = new StreamReader (filename, System.Text.Encoding.UTF8))
			{
				// Semicolon-separated with no header; rows that do not have exactly two fields are
				// ignored.
				using (CsvReader csv = new CsvReader (sr, false, ';'))
				{
					foreach (string[] data in csv)
					{
						if (data.Length == 2)
						{
							string id = data [0];
							string text = data [1];
							if (!table.ContainsKey(id))
							{
								table.Add(id,text);
							}
							else {
								// On a duplicate id the last row wins.
								table[id]=text;
							}
						}
					}
    	        	sr.Close ();
    	    	}
    	    }
		}
		return table;
	}
	
	public string LocalizeString (string key)
	{
		if (_chapterTable != null && _chapterTable.ContainsKey(key))	
			return _chapterTable[key];
		if (_baseTable != null && _baseTable.ContainsKey(key)) 
			return _baseTable[key];
		if (_langsTable != null && _langsTable.ContainsKey(key)) 
			return _langsTable[key];

		if (PoolManager.Instance.HasPool<TextPool>())
		{
			TextPool textPool = PoolManager.Instance.GetPool<TextPool>();
			TextAsset textAsset = textPool.GetTypedAssetById(key);
			if (textAsset != null) return textAsset.Content;
		}
						
		// The prefix marks an unresolved key in the UI instead of showing an empty string.
		return "LOC_"+key;
	}

	public string[] LocalizeStrings(params string[] starts)
	{
		List<string> results = new List<string>();
		List<string> usedKeys = new List<string>();
		if (_chapterTable != null)
		{
			foreach (string key in _chapterTable.Keys)
			{
				foreach (string start in starts)
				{
					// A key that matches several prefixes is added once per prefix.
					if (key.StartsWith(start)) 
					{
						results.Add(_chapterTable[key]);
						usedKeys.Add(key);
					}
				}
			}
		}

		if (_baseTable != null)
		{
			foreach (string key in _baseTable.Keys)
			{
				// Keys already taken from the chapter table are skipped, so chapter text overrides
				// base text. Order follows dictionary enumeration.
				if (!usedKeys.Contains(key))
				{
					foreach (string start in starts)
					{
						if (key.StartsWith(start)) 
						{
							results.Add(_baseTable[key]);
						}
					}
				}
            }
        }

		return results.ToArray();
	}
	
	public string LocalizeAsset (TextAsset asset)
	{
		if (asset == null) return "MISSING ASSET";

		// A resource-specific variant, id_override, takes precedence over everything else.
		if (_mgr.HasResourceOverride() && HasKey (asset.Id+"_"+_mgr.GetResourceOverride()))
		{
			return LocalizeString (asset.Id+"_"+_mgr.GetResourceOverride());
		}
		
		if (_chapterTable != null && _chapterTable.ContainsKey(asset.Id))	
			return _chapterTable[asset.Id];


		// The base table is not consulted here, unlike LocalizeString.
		if (asset.Content != null)
		{
			return asset.Content;
		}

		return "LOC_"+asset.Id;
	}


	public bool HasKey(string key)
	{
		if (_chapterTable != null && _chapterTable.ContainsKey(key))	
			return true;
		if (_baseTable != null && _baseTable.ContainsKey(key)) 
			return true;
		if (_langsTable != null && _langsTable.ContainsKey(key)) 
			return true;

		return false;
	}
}
}
