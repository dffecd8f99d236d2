/*
 * Tags a collider with a ground type and moves it onto the Groundtype layer, which step-sound
 * raycasts search.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
    [AddComponentMenu("GalsaNia/Audio/StepSound Ground Type")]
    [RequireComponent(typeof(Collider))]
    public class StepSoundGroundSource : MonoBehaviour
    {
		public string type = "default";
        
		public void Start()
		{
			this.gameObject.layer = LayerMask.NameToLayer("Groundtype");
		}
		
	}
}
