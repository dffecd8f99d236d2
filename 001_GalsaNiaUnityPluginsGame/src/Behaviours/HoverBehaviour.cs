/*
 * Spins the object about Y at YRotationSpeed degrees per second and bobs its local height around
 * its starting value. The bob is a sine wave of bounceSpeed cycles per second and bounceHeight
 * amplitude.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class HoverBehaviour : MonoBehaviour
	{
		public float bounceOffset = 0;
		public float bounceSpeed = 0.1f;
		public float bounceHeight = 0.5f;

		public float YRotationSpeed = 30;

		private float startYPosition;
		public void Start()
		{
			startYPosition = transform.localPosition.y;
		}

		public void Update()
		{
			// Each unit of bounceOffset adds 90 degrees to the spin and shifts the bob phase. X
			// and Z rotation are reset to 0 every frame.
			transform.eulerAngles = new Vector3(0, YRotationSpeed * Time.time + bounceOffset * 90, 0);

			Vector3 position = transform.localPosition;
			position.y = startYPosition + Mathf.Sin(bounceSpeed * Time.time * Mathf.PI * 2 + bounceOffset) * bounceHeight;
			transform.localPosition = position;
		}
	}
}
