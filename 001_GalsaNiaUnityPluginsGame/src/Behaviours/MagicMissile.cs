/*
 * Points the object along its movement since the last frame and stretches its z scale toward
 * maxDistortion in proportion to that distance.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
    public class MagicMissile : MonoBehaviour {

        public float maxDistortion = 3;

        Vector3 oldPosition;
        Vector3 initialScale;
        public void Start() {
            oldPosition = transform.position;
            initialScale = transform.localScale;
        }

        public void Update() {
            Vector3 movement = transform.position - oldPosition;

            // LookRotation needs a non-zero direction, so a still frame keeps the last rotation.
            if (movement.magnitude > 0.0f) {
                Vector3 normalizedMovement = Vector3.Normalize(movement);
                transform.rotation = Quaternion.LookRotation(normalizedMovement);
            }

            // Lerp clamps its factor, so once distance times fixedDeltaTime reaches 1, the z scale
            // equals maxDistortion.
            transform.localScale = new Vector3(initialScale.x, initialScale.y, Mathf.Lerp(initialScale.z, maxDistortion, movement.magnitude * Time.fixedDeltaTime));

            oldPosition = transform.position;
        }

    }
}
