// Stand-in for the Unity engine: Physics ray tests against the colliders in the scene and trigger overlaps each frame (no simulation).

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

        // Trigger pairs overlapping at the last physics step, and each collider's bounds then.
        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
        private static Dictionary<Collider, Bounds> s_Bounds = new Dictionary<Collider, Bounds>();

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
    
        /// <summary>
        /// The physics step (once a frame, before Update): each trigger collider is tested
        /// against the other enabled colliders of active GameObjects by their world bounds, and
        /// OnTriggerEnter/OnTriggerExit go to the scripts of both GameObjects when a pair starts or
        /// stops overlapping. The stand-in has no rigid bodies: a new overlap counts when one of
        /// the two has moved since the last step (two still colliders never trigger, as two static
        /// ones in the engine); a pair whose collider is gone or inactive gets no exit.
        /// </summary>
        internal static void StepTriggers()
        {
            var bounds = new Dictionary<Collider, Bounds>();
            foreach (Component c in SceneRegistry.ActiveComponents())
            {
                Collider collider = c as Collider;
                if (collider != null && collider.enabled && !c.m_Destroyed)
                {
                    bounds[collider] = collider.bounds;
                }
            }

            var touching = new HashSet<(Collider, Collider)>();
            var colliders = new List<Collider>(bounds.Keys);
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Bounds ba = bounds[a], bb = bounds[b];
                    if ((!a.isTrigger && !b.isTrigger) || a.m_GameObject == b.m_GameObject
                        || ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y
                        || bb.min.y > ba.max.y || ba.min.z > bb.max.z || bb.min.z > ba.max.z)
                    {
                        continue;
                    }
                    if (s_Touching.Contains((a, b)) || s_Touching.Contains((b, a)))
                    {
                        touching.Add(s_Touching.Contains((a, b)) ? (a, b) : (b, a));
                    }
                    else if (Moved(a, ba) || Moved(b, bb))
                    {
                        touching.Add((a, b));
                        SendTrigger("OnTriggerEnter", a, b);
                    }
                }
            }

            foreach ((Collider a, Collider b) in s_Touching)
            {
                if (!touching.Contains((a, b)) && bounds.ContainsKey(a) && bounds.ContainsKey(b))
                {
                    SendTrigger("OnTriggerExit", a, b);
                }
            }
            s_Touching = touching;
            s_Bounds = bounds;
        }

        private static bool Moved(Collider collider, Bounds now)
        {
            Bounds before;
            return s_Bounds.TryGetValue(collider, out before) && before != now;
        }

        private static void SendTrigger(string message, Collider a, Collider b)
        {
            SceneRegistry.SendToScripts(new List<Component>(a.m_GameObject.m_Components), message, false, b);
            SceneRegistry.SendToScripts(new List<Component>(b.m_GameObject.m_Components), message, false, a);
        }
    }
}
