// Stand-in for the Unity engine: Physics ray tests against the colliders in the scene (no simulation).

using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Real ray tests against the enabled colliders of active GameObjects: boxes as oriented
    /// boxes, spheres, capsules (and character controllers), mesh colliders by the bounds of
    /// their mesh. Only colliders whose GameObject layer is in the layer mask are tested; a ray
    /// starting inside a shape does not hit it. Trigger colliders are hit too (Unity 4 default).
    /// </summary>
    public static class Physics
    {
        /// <summary>
        /// Every layer but "Ignore Raycast" (layer 2).
        /// </summary>
        internal const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(origin, direction, distance, layerMask, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(ray.origin, ray.direction, distance, layerMask, out hitInfo);
        }

        /// <summary>
        /// All hits along the ray, nearest first.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Collect(ray.origin, ray.direction, distance, layerMask);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static bool Nearest(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit hit in Collect(origin, direction, distance, layerMask))
            {
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static List<RaycastHit> Collect(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude <= 0f || maxDistance < 0f || float.IsNaN(maxDistance))
            {
                return hits;
            }
            Vector3 dir = direction.normalized;

            Object[] found = Object.FindObjectsOfType(typeof(Collider));
            if (found == null)
            {
                return hits;
            }

            foreach (Object o in found)
            {
                Collider collider = o as Collider;
                if (collider == null || !collider.enabled)
                {
                    continue;
                }
                GameObject go = collider.gameObject;
                if (go == null || !go.activeInHierarchy)
                {
                    continue;
                }
                int layer = go.layer;
                if (layer < 0 || layer > 31 || ((1 << layer) & layerMask) == 0)
                {
                    continue;
                }

                float distance;
                Vector3 normal;
                if (collider.RaycastShape(origin, dir, maxDistance, out distance, out normal))
                {
                    hits.Add(new RaycastHit(collider, origin + dir * distance, normal, distance));
                }
            }
            return hits;
        }
    }
}
