using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class RopeLengthBehaviour : MonoBehaviour 
	{
		public GameObject rope1; // Assumed to be at the player end.
		public GameObject rope2; // Assumed to be at the roll2 end.
		public GameObject roll2;
	
		private float initialScale;
		private float initialTiling;

		public void Start()
		{
			// Tiling and scale are captured once as the base ratio for later re-tiling.
			initialTiling = rope1.renderer.sharedMaterial.mainTextureScale.y;
			initialScale = rope1.transform.localScale.y;
		}

		// Update is called once per frame
		public void Update () 
		{
			// Adjust rope length based on distance.
			// This is all hard-coded because it's the easiest way.

			float length = (roll2.transform.position - this.transform.position).magnitude / 2f;
			// Both halves sit at the midpoint height, each scaled to half the end-to-end distance.
			float height = (this.transform.position.y + roll2.transform.position.y) / 2f;

			rope1.transform.localScale = new Vector3(rope1.transform.localScale.x, length, rope1.transform.localScale.z);
			rope2.transform.localScale = new Vector3(rope2.transform.localScale.x, length, rope2.transform.localScale.z);
		
			rope1.transform.position = new Vector3(rope1.transform.position.x, height, rope1.transform.position.z);
			rope2.transform.position = new Vector3(rope2.transform.position.x, height, rope2.transform.position.z);

			// Avoid stretching.
			float newTiling = initialTiling * (length / initialScale);

			// Tiling grows with length, e.g. scale 1, tiling 2, half-length 3 gives tiling 6,
			// keeping texel size steady.
			rope1.renderer.material.mainTextureScale = rope2.renderer.material.mainTextureScale = new Vector2 
				(
					rope1.renderer.material.mainTextureScale.x,
					newTiling
				);

			// Opposite offsets on the two halves make the pattern meet at the middle.
			rope1.renderer.material.mainTextureOffset = new Vector2
				(
					rope2.renderer.material.mainTextureOffset.x,
					-newTiling
				);

			rope2.renderer.material.mainTextureOffset = new Vector2
				(
					rope2.renderer.material.mainTextureOffset.x,
					newTiling
				);
		}
	}
}
