/*
 * Draws a wobbling line from this object to target through the attached LineRenderer, in the
 * editor as well as in play mode. Each Update places numberOfVertices points evenly along the
 * straight path. It then pushes each point sideways along the object's right and forward axes by
 * Perlin noise scaled by radius.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    [ExecuteInEditMode]
    [RequireComponent(typeof(LineRenderer))]
    public class CreateLineRendererVertices : MonoBehaviour {
        public int numberOfVertices;
        private int actualNumberOfVertices;

        public float radius;

        public Transform target;

        public Vector3 offset;

        void Start() {
            // A random per-instance seed for the noise, so that several lines do not move in step.
            offset = new Vector3(UnityEngine.Random.Range(0f, 100f), UnityEngine.Random.Range(0f, 100f), UnityEngine.Random.Range(0f, 100f));
        }

        void Update() {
            LineRenderer lr = this.GetComponent<LineRenderer>();

            if (numberOfVertices != actualNumberOfVertices) {
                lr.SetVertexCount(numberOfVertices);
                actualNumberOfVertices = numberOfVertices;
            }

            Vector3 point = base.gameObject.transform.position;
            Vector3 up = base.gameObject.transform.up;
            Vector3 forward = base.gameObject.transform.forward;
            Vector3 right = base.gameObject.transform.right;

            for (int i = 0; i < numberOfVertices; i++) {
                float iNormalized = (float)i / (float)(numberOfVertices - 1);
                // iMap is 0 at both ends and 1 in the middle (iNormalized 0 gives 0, 0.5 gives 1),
                // which pins the line's endpoints in place.
                float iMap = 1 - (Mathf.Cos(iNormalized * Mathf.PI * 2) * 0.5f + 0.5f);

                Vector3 vertex = Vector3.Lerp(point, target.position, iNormalized);
                // The sum of a part that changes only once per second, through
                // Mathf.Floor(Time.time), and a weaker part that moves at 16 times the time.
                float noiseX = Mathf.PerlinNoise(transform.rotation.eulerAngles.magnitude + offset.x + Mathf.Floor(Time.time), transform.rotation.eulerAngles.magnitude + offset.y + iNormalized * 2) + Mathf.PerlinNoise(offset.x + Time.time * 16, offset.y + iNormalized * 12) * 0.2f;
                float noise = (noiseX * 2 - 1) * radius * iMap;
                vertex += noise * right + noise * forward;

                lr.SetPosition(i, vertex);
            }
        }
    }
}
