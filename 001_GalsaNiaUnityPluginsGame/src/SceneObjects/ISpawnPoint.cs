/*
 * Spawn location with a position, a rotation and an optional target point.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
	public interface ISpawnPoint
	{
		Vector3 Position		{ get; }
		Quaternion Rotation		{ get; }
		Vector3? Target { get; }
	}
}
