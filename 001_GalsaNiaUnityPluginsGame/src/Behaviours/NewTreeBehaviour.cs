/*
 * Sways a hierarchy of transforms like a tree. Start tags every descendant with a
 * TreeElementBehaviour that stores its starting world position. Each Update walks the hierarchy
 * and places every child from its original offset relative to its parent's current position, so
 * displacement adds up toward the tips. The bend angle grows by bendingFactor per level, so
 * bendingFactor 5 gives 5, 10 and 15 degrees. Gizmos draw every node and its links to its
 * children.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class TreeElementBehaviour : MonoBehaviour
	{
		public Vector3 originalPosition;
	}

	public class NewTreeBehaviour : MonoBehaviour
	{
		public Vector3 windDirection = Vector3.up;
		public float bendingFactor;
		public float wavingSpeed;
		public float wavingSize = 1;
		
		public void Start ()
		{
			SetChildBehaviour(transform);
		}
		private void SetChildBehaviour(Transform transform)
		{
			int childCount = transform.childCount;
			for(int i = 0; i < childCount; ++i)
			{
				Transform child = transform.GetChild(i);

				TreeElementBehaviour behaviour = child.gameObject.GetComponent<TreeElementBehaviour>();
				if (null == behaviour)
					behaviour = child.gameObject.AddComponent<TreeElementBehaviour>();
				
				behaviour.originalPosition = child.position;

				SetChildBehaviour(child);
			}
		}
		
		public void Update ()
		{
			RotateChildren(transform, bendingFactor);
		}

		private void RotateChildren(Transform transform, float angle)
		{
			TreeElementBehaviour behaviour = transform.gameObject.GetComponent<TreeElementBehaviour>();
			
			int childCount = transform.childCount;
			
			for(int i = 0; i < childCount; ++i)
			{
				Transform child = transform.GetChild(i);
				TreeElementBehaviour childBehaviour = child.gameObject.GetComponent<TreeElementBehaviour>();
				
				// The root has no TreeElementBehaviour, so its children measure their offset from
				// the root's current position, while deeper nodes use their parent's original
				// position. Every child needs the component that Start adds.
				Vector3 originalPosition = childBehaviour.originalPosition - (behaviour == null ? transform.position : behaviour.originalPosition);
				
				Vector3 rotAxis = Vector3.Cross(-windDirection, originalPosition);
				
				//find wind angle using dot product
				float windAngle = Vector3.Dot(childBehaviour.originalPosition, windDirection);
				
				// The wave phase uses the child's original position along the wind, so nodes at
				// different heights swing out of step.
				Matrix4x4 ModelMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(angle * Mathf.Sin(windAngle * wavingSize + Time.time * wavingSpeed), rotAxis), Vector3.one);
				
				// Only the rotated y is applied; x and z keep the original offset.
				child.position = transform.position + new Vector3(originalPosition.x, ModelMatrix.MultiplyVector(originalPosition).y, originalPosition.z);
				
				RotateChildren(child, angle + bendingFactor);
			}
		}

		public void OnDrawGizmos()
		{
			Gizmos.color = Color.white;
			DrawGizmosToChildren(transform);
		}
		private void DrawGizmosToChildren(Transform transform)
		{
			Gizmos.DrawWireSphere (transform.position, 0.1f);
			int childCount = transform.childCount;
			for(int i = 0; i < childCount; ++i)
			{
				Transform child = transform.GetChild(i);
				Gizmos.DrawLine(transform.position, child.position);
				DrawGizmosToChildren(child);
			}
		}
	}
}
