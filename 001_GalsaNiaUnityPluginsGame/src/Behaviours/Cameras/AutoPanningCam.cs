/*
 * Keeps the camera aimed at a focus point that follows the Target's projection onto the segment
 * between Min and Max. Each enabled frame, Update eases the focus toward that projection at a
 * speed that grows with the distance raised to Exponent, and ignores offsets within DeadZone. The
 * managers passed to the two SetComponent overloads supply events. A completed scene change snaps
 * the focus at once. A shot change snaps it only while no focus is held, that is, before the first
 * enabled frame or while the camera is disabled. Handlers are detached when a manager is replaced
 * and on destroy.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("GalsaNia/Camera/Auto Panning Cam")]
	public class AutoPanningCam : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>, IApplicationComponentBehaviour<SceneManager>
	{
		//--- Attributes ---
		public Transform Target;
		public float Agility = 2;
		public float Exponent = 1.5f;
		public float DeadZone = 0.2f;
		public Transform Min;
		public Transform Max;
		public Transform DebugDummy = null;

		private Vector3 _focusPoint = Vector3.zero;
		private bool _hasFocusPoint = false;

		// Our back reference
		private CameraManager _cameraManager = null;
		private SceneManager _sceneManager = null;

		// Called once before the first Update call.
		public void Start()
		{
		}

		/// <summary>
		/// Called once each frame.
		/// </summary>
		public void Update()
		{
			// While the camera is disabled the focus is dropped, so the first enabled frame snaps
			// to the projection instead of easing from a stale point.
			if (!GetComponent<Camera>().enabled)
			{
				_hasFocusPoint = false;
				return;		
			}

			Vector3 proj = ClosestPointOnLine(Min.position, Max.position, Target.position);

			if (_hasFocusPoint)
			{
				Vector3 ofs = proj - _focusPoint;
				float dist = ofs.magnitude;
				// Example: dist 1, Exponent 1.5, Agility 2 and deltaTime 0.02 give a scale of
				// 0.04; clamping to dist stops a large step from overshooting the projection.
				float scale = Mathf.Pow(dist, Exponent) * Time.deltaTime * Agility;
				if (dist > DeadZone)
				{
					scale = Mathf.Clamp(scale, 0, dist);
					_focusPoint += scale * ofs.normalized;
				}
			}
			else
			{
				_focusPoint = proj;
			}
			_hasFocusPoint = true;

			transform.LookAt(_focusPoint);
			
			if(DebugDummy != null)
			{
				DebugDummy.position = _focusPoint;
			}
		}

		/// <summary>
		/// Finds the closest point of a segment ab to point p.
		/// </summary>
		private Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ap = p - a;
			Vector3 ab = b - a;
			// Dividing the projected length by |ab| gives the fraction along the segment, and
			// clamping it to 0..1 keeps the point between a and b.
			float proj = Vector3.Dot(ab.normalized, ap) / ab.magnitude; 
			return a + ab * Mathf.Clamp(proj, 0, 1);
		}

		public void SetComponent(CameraManager component)
		{
			// Passing the instance already held does nothing, so the handler is never subscribed
			// twice.
			if (!ReferenceEquals(_cameraManager, component))
			{
				if (_cameraManager != null)
				{
					_cameraManager.ShotChanged -= OnShotChanged;
					_cameraManager = null;
				}
				if (component != null)
				{
					_cameraManager = component;
					_cameraManager.ShotChanged += OnShotChanged;
				}
			}
		}

		private void OnShotChanged(SceneCamera newShot)
		{
			if (!_hasFocusPoint)
				SetFocus();
		}

		public void SetComponent(SceneManager component)
		{
			if(!ReferenceEquals(_sceneManager,component))
			{
				if(_sceneManager != null)
				{
					_sceneManager.SceneChangeComplete -= OnSceneChangeComplete;
					_sceneManager = null;
				}
				if(component != null)
				{
					_sceneManager = component;
					_sceneManager.SceneChangeComplete += OnSceneChangeComplete;
				}
			}
		}
		
		/// <summary>
		/// Called when MonoBehaviour will be destroyed. 
		/// Resources are also freed when a Level is unloaded. 
		/// Remove all references you have created as these will keep stuff in memory
		/// </summary>
		private void OnDestroy()
		{
			if (_cameraManager != null)
			{
				_cameraManager.ShotChanged -= OnShotChanged;
			}
			if(_sceneManager != null)
			{
				_sceneManager.SceneChangeComplete -= OnSceneChangeComplete;
			}
		}

		private void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
		{
			SetFocus();
		}

		private void SetFocus()
		{
			if (Target != null)
			{
				_focusPoint = ClosestPointOnLine(Min.position, Max.position, Target.position);
				transform.LookAt(_focusPoint);
			}
		}
	}
}
