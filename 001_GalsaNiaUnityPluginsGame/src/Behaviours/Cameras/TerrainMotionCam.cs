/*
 * Each frame moves a point from start toward target at `speed` units per second, wrapping back to
 * start after reaching target. It then places this object at the pose of every enabled camera not
 * tagged GuiCamera or BgCamera, shifted by that point. When several cameras qualify, the last one
 * found sets the final pose.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [RequireComponent(typeof (Camera))]
    [AddComponentMenu("GalsaNia/Camera/Bg Motion Cam")]
    internal class TerrainMotionCam : MonoBehaviour
    {
        private Vector3 _trainPos = new Vector3();
        private float _progress = 0;

        public float speed = 20;
        public GameObject start;
        public GameObject target;

        public void Update()
        {
            UpdateTrainPos();

            foreach (Camera cam in FindObjectsOfType(typeof(Camera)))
            {
                if (cam.tag != "GuiCamera" && cam.tag != "BgCamera" && cam.enabled)
                {
                    transform.position = cam.transform.position;
                    transform.rotation = cam.transform.rotation;
                    transform.position += _trainPos;
                }
            }
        }

        private void UpdateTrainPos()
        {
            var startPos = start.transform.position;
            var targetPos = target.transform.position;

            var travelDst = (startPos - targetPos).magnitude;
            var travelAmount = this.speed * Time.deltaTime;
            // Progress is a share of the path: distance 100 and speed 20 advance 0.2 per second,
            // so one pass takes 5 s.
            _progress += travelAmount/travelDst;

            while(_progress > 1) _progress--;

            _trainPos = startPos + (targetPos - startPos) * _progress;
        }
    }
}
