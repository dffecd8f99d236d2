/*
 * Turns the object from its starting local rotation toward the mouse cursor every frame. The eased
 * offset of the cursor from the screen centre scales a yaw around world up and a pitch around the
 * object's own left axis.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [AddComponentMenu("GalsaNia/Camera/Mouse Cursor Follow")]
    public class MouseCursorFollow : MonoBehaviour
    {
        private Quaternion initialOrientation;

        public float maxVerticalRotation = 0.0f;
        public float maxHorizonatlRotation = 10.0f;

        //
        // Start() is called on the frame when a script is enabled just before
        // any of the Update methods is called the first time.
        //
        public void Start()
        {
            this.initialOrientation = this.transform.localRotation;
        }

        //
        // Update() is called once per frame
        //
        public void Update()
        {
            var hor = this.GetRelativeHorizontalMousePosition();
            var ver = this.GetRelativeVerticalMousePosition();

            // Resetting to the starting rotation first keeps each frame's turn from adding to the
            // previous one.
            this.transform.localRotation = this.initialOrientation;
            this.transform.Rotate(Vector3.up, this.maxHorizonatlRotation * hor, Space.World);
            this.transform.Rotate(Vector3.left, this.maxVerticalRotation * ver, Space.Self);
        }

        private float GetRelativeHorizontalMousePosition()
        {
            var halfScreen = Screen.width * 0.5f;
            var diff = Input.mousePosition.x - halfScreen;
            // Gives -1 at the left or bottom edge, 0 at the centre and 1 at the right or top edge.
            var rel = diff / halfScreen;

            return this.Ease(rel);
        }

        private float GetRelativeVerticalMousePosition()
        {
            var halfScreen = Screen.height * 0.5f;
            var diff = Input.mousePosition.y - halfScreen;
            var rel = diff / halfScreen;

            return this.Ease(rel);
        }

        private float Ease(float v)
        {
            // sin(1.7·v) is nearly linear near the centre, peaks at v ≈ 0.92 and gives about 0.99
            // at the screen edge.
            return (float)Math.Sin(v * 1.7);
        }
    }
}
