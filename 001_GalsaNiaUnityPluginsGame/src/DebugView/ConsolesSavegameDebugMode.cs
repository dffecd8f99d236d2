/*
 * Shows a debug menu that loads savegames from the "debug_saves" folder under the streaming assets
 * path. Refresh rebuilds the option list with a REFRESH entry plus one entry per .ksg file.
 * Picking a file parses it as XML and hands it to the savegame manager.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Savegame;
using System.IO;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	/// <summary>
	/// Loads the savegames locally from a location on the HDD or MAC
	/// </summary>
	public class ConsolesSavegameDebugMode : DebugMode
	{
		
		OptionsCollection _options;
		
		public override string Name{ get { return "Debug Savegames"; } }
		
		public override string Description{ get { return "Loads PC Savegames from '<streaming assets>/debug_saves'"; } }
		
		public ConsolesSavegameDebugMode(DebugView view) : base(view)
		{
			_options = new OptionsCollection();
			
			Refresh();
		}
		
		private void Refresh()
		{
			_options.Clear();
			
			// The REFRESH option calls Refresh again, which clears and rebuilds the list so that
			// files added on disk show up.
			_options.AddOption("REFRESH", () => 
			{
				Refresh();
			});
			
			DirectoryInfo directory = new DirectoryInfo( Path.Combine( Application.streamingAssetsPath, "debug_saves") );
			
			// If the folder is missing, only the REFRESH option is shown.
			if (directory.Exists)
			{
				
				foreach(FileInfo file in directory.GetFiles("*.ksg"))
				{
					// A fresh local is made in each iteration so every option's lambda loads its
					// own file path.
					string temp = file.FullName;
					_options.AddOption(file.Name, () => Load(temp) );
				}
			}
		}
		
		private void Load(string filename)
		{
			using(FileStream fs = File.OpenRead( filename ) ) 
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, the parser does not fetch external entities or DTDs referenced
				// by the file.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(fs);
				
				fs.Close();
				
				XmlSavegameItem item = new XmlSavegameItem(xmlDoc, filename);
				
				View.Application.SavegameManager.Load(item, null);
			}
		}
		
		public override void Update()
		{
			_options.Update();
		}
		
		public override void PrintContent()
		{
			_options.PrintContent();
		}
	}
}
