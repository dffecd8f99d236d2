using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
/// <summary>
/// Console saves always report Autosave and an empty name; the setters ignore values.
/// </summary>
public class ConsoleSavegameItem : AbstractSavegameItem
{
	private string _targetdEpisode = "";
	private bool _episodeCompleteSavegame;

	public override SavegameType Type
	{
		get { return SavegameType.Autosave; }
		set { }
	}
	public override bool EpisodeCompleteSavegame 
	{
		get { return _episodeCompleteSavegame; }
		set { _episodeCompleteSavegame = value; }
	}
	
	public override string TargetedEpisode
	{
		get { return _targetdEpisode; }
		set { _targetdEpisode = value; }
	}
	
	public override string Name
	{
		get { return ""; }
		set { }
	}

	public override byte[] GetData()
	{
		// Raw data is not available for console saves, so callers must not request it.
		throw new System.NotSupportedException();
	}
}
}
