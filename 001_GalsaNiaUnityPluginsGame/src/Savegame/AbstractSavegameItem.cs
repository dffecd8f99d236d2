using System;
using UnityEngine;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
public abstract class AbstractSavegameItem : IComparable<AbstractSavegameItem>
{
	public virtual string Version {get;set;}
	public virtual string Episode {get;set;}
	public virtual string Chapter {get;set;}
	private string _scene;

	public abstract SavegameType Type {get;set;}
	public abstract bool EpisodeCompleteSavegame { get;set;}
	public abstract string TargetedEpisode {get;set;}
	public virtual DateTime CreationDateTime {get;set;}
	public virtual TimeSpan TimePlayed {get;set;}
	public virtual XmlElement Gamestate {get;set;}
	
	public abstract string Name {get;set;}
	public virtual string Filename {get;set;}
	
	public abstract byte[] GetData();
	public int CompareTo(AbstractSavegameItem other)
	{
		// Reversed comparison, so sorting puts the newest savegame first.
		return other.CreationDateTime.CompareTo(CreationDateTime);
	}

	public string CurrentScene {
		get {
			if(string.IsNullOrEmpty(_scene)) {
				// Throws if Gamestate is null. The result is cached, and "unknown" is cached too,
				// so a later Gamestate change is not seen.
				var currentScene = Gamestate.SelectSingleNode("currentscene") as XmlElement;
				if(currentScene != null) {
					_scene = currentScene.GetAttribute("sceneid");
				}
				else
				{
					_scene = "unknown";
				}
			}
			return _scene;
		}
	}

	public override string ToString()
	{
		return $"[{Type}] {Name} - {TimePlayed}";
	}
	
	public enum SavegameType
	{
		Default,
		Quicksave,
		Autosave
	}
}
}
