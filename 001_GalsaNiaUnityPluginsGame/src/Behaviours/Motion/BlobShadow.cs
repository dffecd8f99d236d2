/*
 * Each frame, points this object's Projector at Target, sets the far clip plane to twice their
 * distance (3 units apart gives 6), and makes the projector ignore the parent object's layer.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
	[AddComponentMenu("GalsaNia/Character/BlobShadow")]
	public class BlobShadow : MonoBehaviour
	{
		public GameObject Target;

		private Projector _proj;
	
		public void Update()
		{
			if (Target != null)
			{
				// Once Target is set, this object needs a Projector and a parent transform.
				if (_proj == null) _proj = gameObject.GetComponent<Projector>();
				
				_proj.farClipPlane = (gameObject.transform.position - Target.transform.position).magnitude * 2.0f;
				_proj.ignoreLayers = 1 << gameObject.transform.parent.gameObject.layer;
				gameObject.transform.LookAt(Target.transform);
			}
		}
	}
}
