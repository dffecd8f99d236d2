/*
 * Component that ties a scene object to its SceneCharacter through a settable Owner property.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours{
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;

public class CharacterBehaviour : MonoBehaviour
{
	private SceneCharacter _owner;
	
	public SceneCharacter Owner {
		get { return _owner; }
		set { _owner = value; }
	}
}
}
