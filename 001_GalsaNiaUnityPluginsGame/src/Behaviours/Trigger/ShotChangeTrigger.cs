/*
 * Requests a change from shot FromShot to ToShot through the CameraManager when a collider enters
 * this trigger, but only while GUI interaction is allowed and shot changes are not blocked.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Trigger
{
	[RequireComponent(typeof(Collider))]
	[AddComponentMenu("GalsaNia/Trigger/Shot Change Trigger")]
    public class ShotChangeTrigger : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
	{
        private CameraManager _cameraManager;

		public string FromShot;
		public string ToShot;
        public bool tween;

		public void Start()
		{
			// OnTriggerEnter fires only on trigger colliders.
			collider.isTrigger = true;
		}

	    public void SetComponent(CameraManager component)
	    {
	        _cameraManager = component;
	    }

		public void OnTriggerEnter(Collider other)
		{
            // Entries before SetComponent are ignored.
            if(_cameraManager == null) return;

            if (!_cameraManager.Control.MayInteract(BlockOperations.Gui)) return;
            if (_cameraManager.CurrentCamera.ShotName == FromShot && !string.IsNullOrEmpty(ToShot) && !_cameraManager.ShotChangeBlocked)
            {
                _cameraManager.ShotChangeTriggered(ToShot, this.gameObject);
            }
		}

	}

}
