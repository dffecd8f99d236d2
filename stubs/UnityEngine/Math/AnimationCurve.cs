// Stand-in for the Unity engine: AnimationCurve, keys evaluated by cubic Hermite interpolation.
using System;

namespace UnityEngine
{
    public sealed class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            SetKeys(keys);
        }

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        /// <summary>A copy of the keys, in time order. Setting replaces all keys.</summary>
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set { SetKeys(value); }
        }

        public int length
        {
            get { return m_Keys.Length; }
        }

        public Keyframe this[int index]
        {
            get { return m_Keys[index]; }
        }

        /// <summary>
        /// The curve's value at time: 0 without keys; the first (last) key's value before (after)
        /// the keys; between two keys a cubic Hermite segment using the left key's outTangent and
        /// the right key's inTangent (an infinite tangent makes the segment a step).
        /// </summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[count - 1].time)
            {
                return m_Keys[count - 1].value;
            }
            int right = 1;
            while (right < count - 1 && m_Keys[right].time < time)
            {
                right++;
            }
            Keyframe k0 = m_Keys[right - 1];
            Keyframe k1 = m_Keys[right];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private void SetKeys(Keyframe[] keys)
        {
            Keyframe[] copy = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            // Stable sort by time, so keys given at the same time keep their order.
            int[] order = new int[copy.Length];
            float[] times = new float[copy.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                order[i] = i;
                times[i] = copy[i].time;
            }
            Array.Sort(order, (a, b) =>
            {
                int c = times[a].CompareTo(times[b]);
                return c != 0 ? c : a.CompareTo(b);
            });
            Keyframe[] sorted = new Keyframe[copy.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                sorted[i] = copy[order[i]];
            }
            m_Keys = sorted;
        }
    }
}
