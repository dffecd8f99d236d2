/*
 * Wraps a shot object whose camera children, one per aspect ratio, are found through a fixed
 * locator path built from an aspect string such as "16_9". Activate enables the camera, audio
 * listener and DollyCam under one aspect and records that Camera. Deactivate disables all four
 * aspects and clears it. Reset restores the local pose captured at construction. The coroutines
 * play animations and report success or failure through a callback.
 */
using System.Collections;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
	public class SceneCamera
	{
		private GameObject _gameObject;
		private ShotIdentifier _identifier;
		public Camera _camera;
		private Vector3 _defaultPosition;
		private Quaternion _defaultRotation;
		
		// ----[Access Properties]
		
		public ShotIdentifier Identifier { get { return _identifier; } }
		public Camera Camera { get { return _camera; } }
		public GameObject GameObject { get { return _gameObject; } }
		public string ShotName { get { return _identifier.shotName; } }
		// ----[Constructors]
		
		public SceneCamera(ShotIdentifier identifier)
		{
			_identifier = identifier;
			_gameObject = identifier.gameObject;
			
			_defaultPosition = _gameObject.transform.localPosition;
			// Local pose at construction, which Reset restores.
			_defaultRotation = _gameObject.transform.localRotation;
			
			// The camera list includes renders in all aspect ratios. We assume they all contain the camera component,
			// and grab 16:9. If they all have the camera disabled on load, we won't have a good object.
			Transform cameraTransform = GetCameraTransform("16_9");
			if (cameraTransform != null)
			{
				// GetCameraTransform falls back to the shot's own transform, so this takes the
				// Camera from whichever transform comes back. That Camera can still be null.
				_camera = cameraTransform.camera;
			}
		}
		
		/// <summary>
		/// Returns the first override that is of type T.
		/// </summary>
		public T GetOverride<T>() where T : class
		{
			// Takes the first OverrideBehaviour on the shot that provides T, and returns null when
			// there is none.
			var provider = _gameObject.GetComponents<OverrideBehaviour>().OfType<IOverrideProvider<T>>().FirstOrDefault();
			if (provider != null)
			{
				return provider.GetOverride();
			}
			return default(T);
		}
		
		private Transform GetCameraTransform(string aspect)
		{
			// For example, "4_3" gives "cam_position_locators/locAlign_cam_4_3/4_3".
			string path = "cam_position_locators/locAlign_cam_" + aspect + "/" + aspect;
			Transform cameraTransform = _gameObject.transform.Find(path);
			
			// If the transform does not exist, use the shot's transform by default
			if (cameraTransform == null)
			{
				cameraTransform = _gameObject.transform;
				Debug.LogWarning("[" + this.GetType().Name + "]" + "Couldn't find camera transform: " + path + "; using fallback");
			}
			
			return cameraTransform;
		}
		
		private void SetEnable(Transform cameraTransform, bool enable)
		{
			cameraTransform.EnableBehavior<Camera>(enable);
			cameraTransform.EnableBehavior<AudioListener>(enable);
			
			cameraTransform.EnableBehavior<GalsaNia.UnityPlugins.Game.Behaviours.Cameras.DollyCam>(enable);
		}
		
		public void Activate(string aspect)
		{
			Transform cameraTransform = GetCameraTransform(aspect);
			_camera = cameraTransform.camera;
			SetEnable(cameraTransform, true);
		}
		
		public void Deactivate()
		{
			// Disables every aspect, so callers need not remember which one was activated.
			SetEnable(GetCameraTransform("16_10"), false);
			SetEnable(GetCameraTransform("16_9"), false);
			SetEnable(GetCameraTransform("4_3"), false);
			SetEnable(GetCameraTransform("5_4"), false);
			_camera = null;
		}
		
		public void Reset()
		{
			_gameObject.transform.localPosition = _defaultPosition;
			_gameObject.transform.localRotation = _defaultRotation;
		}
		
		internal IEnumerator PlayDefaultAnimation(ApplicationActionCompleteCallback onComplete)
		{
			// Waits at each end of frame until the clip stops or the animation component is gone,
			// then reports Success. It reports Failed at once when there is no clip or no
			// animation, and does nothing when onComplete is null.
			var defaultClip = Identifier.GetDefaultAnimation(Identifier.animation);
			
			if (defaultClip != null && Identifier.animation != null)
			{
				Identifier.animation.Play(defaultClip.name);
				while (Identifier.animation != null && Identifier.animation.IsPlaying(defaultClip.name))
				{
					yield return new WaitForEndOfFrame();
				}
				if (onComplete != null)
				{
					onComplete(ApplicationActionResult.Success);
				}
			}
			else if (onComplete != null)
			{
				onComplete(ApplicationActionResult.Failed);
			}
		}
		
		internal IEnumerator PlayAnimation(string name, bool resetCamPositon = false, ApplicationActionCompleteCallback onComplete = null)
		{
			// Check if camera animation exist
			UnityEngine.Animation animComponent = _gameObject.GetComponent<UnityEngine.Animation>();
			// Reports Failed when the shot has no Animation or no clip by this name. StopAll halts
			// other clips first.
			if(animComponent != null && animComponent[name] != null)
			{
				// Play the animation
				animComponent.Play(name, PlayMode.StopAll);
				
				// Wait until the animation is finished playing
				while (animComponent.IsPlaying(name))
				{
					yield return new WaitForEndOfFrame();
				}
				
				if (resetCamPositon)
				{
					// Re-sample the animation to reset our camera position
					_gameObject.SampleAnimation(animComponent.GetClip(name), 0);
				}
				
				if(onComplete != null)
				{
					onComplete(ApplicationActionResult.Success);
				}
			}
			else if(onComplete != null)
			{
				onComplete(ApplicationActionResult.Failed);
			}
		}
		
		private void SetCullingMask(Transform cameraTransform, int cullingMask)
		{
			Camera c = cameraTransform.GetComponent<Camera>();
			if(c != null)
			{
				c.cullingMask = cullingMask;
			}
		}
		
		public int CullingMask
		{
			get
			{
				// Reads from the current Camera, so an activated camera must be present;
				// Deactivate sets it to null.
				return Camera.cullingMask;
			}
			set
			{
				// Writes the mask to all four aspect cameras and skips any transform without a
				// Camera.
				SetCullingMask(GetCameraTransform("16_10"), value);
				SetCullingMask(GetCameraTransform("16_9"), value);
				SetCullingMask(GetCameraTransform("4_3"), value);
				SetCullingMask(GetCameraTransform("5_4"), value);
			}
		}
	}
}
