/*
 * Pins the object's local position to its value at Awake by restoring it in LateUpdate, after
 * animation has run each frame.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
    public class FreezeBoneBehaviour : MonoBehaviour
    {
        private Vector3 freezePosition;

        void Awake()
        {
            freezePosition = this.transform.localPosition;
        }

        void LateUpdate()
        {
            this.transform.localPosition = freezePosition;
        }
    }
}
