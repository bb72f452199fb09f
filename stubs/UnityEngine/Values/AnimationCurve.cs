// Stand-in for the Unity engine: AnimationCurve and Keyframe (piecewise linear between keys).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys ?? new Keyframe[0];

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Keys.Length;

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            for (int i = 1; i < n; i++)
            {
                if (time > m_Keys[i].time) continue;
                Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
                float span = k1.time - k0.time;
                return span > 0f ? Mathf.LerpUnclamped(k0.value, k1.value, (time - k0.time) / span) : k1.value;
            }
            return m_Keys[n - 1].value;
        }
    }
}
