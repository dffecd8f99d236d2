/*
 * Copies the target's world position every frame, and also its rotation when followRotation is
 * set; it does nothing without a target.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class FollowGameobject : MonoBehaviour
	{
		public Transform target;
		public bool followRotation = false;

		public void Update()
		{
			if (target == null)
				return;

			transform.position = target.position;

			if (followRotation)
				transform.rotation = target.rotation;
		}
	}
}
