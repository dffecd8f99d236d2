/*
 * Lets a camera be flown around for debugging. While the camera is enabled, Update moves it along
 * its local sideways and forward axes and turns it by yaw and pitch from the input axes, all
 * scaled by frame time. Awake records the starting local pose, and Reset restores it.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("GalsaNia/Debug/Free Camera")]
	public class FreeCameraScript : MonoBehaviour
	{
		public float speed = 5f;
		public float sensistivity = 45;
		private Vector3 startPosition;
		private Quaternion startOrientation;

		public void Awake()
		{
			startPosition = transform.localPosition;
			startOrientation = transform.localRotation;
		}

		public void Reset()
		{
			transform.localPosition = startPosition;
			transform.localRotation = startOrientation;
		}

		public void Update()
		{
			if(camera.enabled)
			{
				Vector3 movement = new Vector3();
				movement.x = Input.GetAxis("Axis 1");
				movement.z = Input.GetAxis("Axis 2");
				movement *= Time.deltaTime * speed;
				transform.Translate(movement, Space.Self);
				// Yaw turns about the world up axis so the horizon stays level, while pitch turns
				// about the camera's own X axis.
				transform.Rotate(new Vector3(0f, 1f, 0f), Input.GetAxis("Axis 4")*Time.deltaTime * sensistivity, Space.World);
				transform.Rotate(new Vector3(-1f, 0f, 0f), Input.GetAxis("Axis 5") * Time.deltaTime * sensistivity, Space.Self); 
			}
		}
	}
}
