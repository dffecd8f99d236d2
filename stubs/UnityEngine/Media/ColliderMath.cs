// Stand-in for the Unity engine: geometry shared by the colliders (boxes, spheres, capsules in world space).

namespace UnityEngine
{
    /// <summary>
    /// Ray and bounds geometry used by the collider shapes. Directions passed in are normalized.
    /// </summary>
    internal static class ColliderMath
    {
        private const float Epsilon = 1e-7f;

        /// <summary>
        /// World bounds of a local box (center, size) placed by a local-to-world matrix.
        /// </summary>
        public static Bounds TransformBox(Matrix4x4 localToWorld, Vector3 center, Vector3 size)
        {
            float hx = System.Math.Abs(size.x) * 0.5f;
            float hy = System.Math.Abs(size.y) * 0.5f;
            float hz = System.Math.Abs(size.z) * 0.5f;

            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, minZ = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity, maxZ = float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    center.x + ((i & 1) != 0 ? hx : -hx),
                    center.y + ((i & 2) != 0 ? hy : -hy),
                    center.z + ((i & 4) != 0 ? hz : -hz));
                Vector3 p = localToWorld.MultiplyPoint(corner);
                minX = System.Math.Min(minX, p.x);
                minY = System.Math.Min(minY, p.y);
                minZ = System.Math.Min(minZ, p.z);
                maxX = System.Math.Max(maxX, p.x);
                maxY = System.Math.Max(maxY, p.y);
                maxZ = System.Math.Max(maxZ, p.z);
            }
            return FromMinMax(new Vector3(minX, minY, minZ), new Vector3(maxX, maxY, maxZ));
        }

        public static Bounds FromMinMax(Vector3 min, Vector3 max)
        {
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Length of each local axis after the local-to-world matrix (the world scale).
        /// </summary>
        public static Vector3 AxisScale(Matrix4x4 localToWorld)
        {
            return new Vector3(
                localToWorld.MultiplyVector(new Vector3(1f, 0f, 0f)).magnitude,
                localToWorld.MultiplyVector(new Vector3(0f, 1f, 0f)).magnitude,
                localToWorld.MultiplyVector(new Vector3(0f, 0f, 1f)).magnitude);
        }

        /// <summary>
        /// Ray against an axis-aligned box (min, max) by the slab method, in whatever space the
        /// ray is given (t is measured along the direction as given). normalAxis/normalSign tell
        /// the face hit.
        /// </summary>
        public static bool RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float t, out int normalAxis, out float normalSign)
        {
            t = 0f;
            normalAxis = 0;
            normalSign = 0f;

            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Component(origin, axis);
                float d = Component(direction, axis);
                float lo = Component(min, axis);
                float hi = Component(max, axis);

                if (System.Math.Abs(d) < Epsilon)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }

                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normalAxis = axis;
                    normalSign = sign;
                }
                if (t2 < tExit)
                {
                    tExit = t2;
                }
                if (tEnter > tExit)
                {
                    return false;
                }
            }

            // Starting inside (or all axes parallel) is no hit.
            if (float.IsNegativeInfinity(tEnter) || tEnter < 0f)
            {
                return false;
            }
            t = tEnter;
            return true;
        }

        /// <summary>
        /// Ray against a world-space axis-aligned box, normal included.
        /// </summary>
        public static bool RayBounds(Vector3 origin, Vector3 direction, Bounds bounds, float maxDistance, out float distance, out Vector3 normal)
        {
            // Mesh colliders are hit through here, so their rays stop on the mesh's world-space
            // box with an axis-aligned normal, unlike Unity, which tests the mesh's triangles.
            Vector3 half = bounds.size * 0.5f;
            int axis;
            float sign;
            normal = Vector3.zero;
            if (!RayBox(origin, direction, bounds.center - half, bounds.center + half, out distance, out axis, out sign) || distance > maxDistance)
            {
                return false;
            }
            normal = AxisVector(axis, sign);
            return true;
        }

        /// <summary>
        /// Ray against a sphere; no hit when the origin is inside.
        /// </summary>
        public static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float t)
        {
            t = 0f;
            Vector3 m = origin - center;
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c < 0f)
            {
                return false;
            }
            float b = Vector3.Dot(m, direction);
            float disc = b * b - c;
            if (disc < 0f)
            {
                return false;
            }
            t = -b - (float)System.Math.Sqrt(disc);
            return t >= 0f;
        }

        /// <summary>
        /// Ray against a capsule (segment p0-p1 swept by radius); no hit when the origin is inside.
        /// </summary>
        public static bool RayCapsule(Vector3 origin, Vector3 direction, Vector3 p0, Vector3 p1, float radius, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;

            Vector3 axis = p1 - p0;
            float axisLength = axis.magnitude;
            if (DistanceToSegmentSquared(origin, p0, p1) < radius * radius)
            {
                return false;
            }

            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;

            float ts;
            if (RaySphere(origin, direction, p0, radius, out ts) && ts < best)
            {
                best = ts;
                bestNormal = (origin + direction * ts - p0).normalized;
            }
            if (RaySphere(origin, direction, p1, radius, out ts) && ts < best)
            {
                best = ts;
                bestNormal = (origin + direction * ts - p1).normalized;
            }

            if (axisLength > Epsilon)
            {
                Vector3 ua = axis * (1f / axisLength);
                Vector3 m = origin - p0;
                Vector3 dPerp = direction - ua * Vector3.Dot(direction, ua);
                Vector3 mPerp = m - ua * Vector3.Dot(m, ua);
                float a = Vector3.Dot(dPerp, dPerp);
                if (a > Epsilon)
                {
                    float b = 2f * Vector3.Dot(mPerp, dPerp);
                    float c = Vector3.Dot(mPerp, mPerp) - radius * radius;
                    float disc = b * b - 4f * a * c;
                    if (disc >= 0f)
                    {
                        float tc = (-b - (float)System.Math.Sqrt(disc)) / (2f * a);
                        if (tc >= 0f && tc < best)
                        {
                            float s = Vector3.Dot(m + direction * tc, ua);
                            if (s >= 0f && s <= axisLength)
                            {
                                best = tc;
                                bestNormal = (mPerp + dPerp * tc).normalized;
                            }
                        }
                    }
                }
            }

            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            t = best;
            normal = bestNormal;
            return true;
        }

        public static float DistanceToSegmentSquared(Vector3 point, Vector3 p0, Vector3 p1)
        {
            Vector3 axis = p1 - p0;
            float lengthSquared = Vector3.Dot(axis, axis);
            float s = lengthSquared > Epsilon ? Vector3.Dot(point - p0, axis) / lengthSquared : 0f;
            s = s < 0f ? 0f : (s > 1f ? 1f : s);
            Vector3 closest = p0 + axis * s;
            Vector3 diff = point - closest;
            return Vector3.Dot(diff, diff);
        }

        /// <summary>
        /// Maps a local-space normal to world space with the inverse transpose of the
        /// local-to-world matrix (the transpose of worldToLocal), then normalizes it.
        /// </summary>
        public static Vector3 NormalToWorld(Matrix4x4 worldToLocal, Vector3 n)
        {
            Vector3 w = new Vector3(
                worldToLocal.m00 * n.x + worldToLocal.m10 * n.y + worldToLocal.m20 * n.z,
                worldToLocal.m01 * n.x + worldToLocal.m11 * n.y + worldToLocal.m21 * n.z,
                worldToLocal.m02 * n.x + worldToLocal.m12 * n.y + worldToLocal.m22 * n.z);
            return w.normalized;
        }

        public static Vector3 AxisVector(int axis, float sign)
        {
            switch (axis)
            {
                case 0:
                    return new Vector3(sign, 0f, 0f);
                case 1:
                    return new Vector3(0f, sign, 0f);
                default:
                    return new Vector3(0f, 0f, sign);
            }
        }

        public static float Component(Vector3 v, int axis)
        {
            switch (axis)
            {
                case 0:
                    return v.x;
                case 1:
                    return v.y;
                default:
                    return v.z;
            }
        }
    }
}
