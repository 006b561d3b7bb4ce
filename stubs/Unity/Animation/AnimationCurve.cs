// Stand-in of Unity (AnimationCurve, Keyframe, Gradient): not the real engine; only what src/ uses.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        // Slopes into and out of the key (0 gives a flat, smooth key, as Keyframe(time, value) does in Unity).
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    // Cubic Hermite curve through its keys, clamped before the first and after the last key.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Keys sorted by time (a copy, as in Unity).
        public Keyframe[] keys
        {
            get => m_Keys == null ? new Keyframe[0] : (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k == null || k.Length == 0) return 0f;
            // Outside the keys this stub always holds the end values. Unity instead follows the
            // curve's preWrapMode and postWrapMode, which can also loop or ping-pong.
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;

            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            // This is an unweighted cubic Hermite, with each tangent scaled by the segment length.
            // This stub's Keyframe has no weights or weighted mode, which Unity's Keyframe adds,
            // so only curves with unweighted keys evaluate as they do in Unity.
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Colors and alphas blended linearly between keys; white by default.
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
                else if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
                else
                {
                    int i = 1;
                    while (m_ColorKeys[i].time < time) i++;
                    GradientColorKey a = m_ColorKeys[i - 1], b = m_ColorKeys[i];
                    c = Color.Lerp(a.color, b.color, (time - a.time) / (b.time - a.time));
                }
            }

            float alpha = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
                else if (time >= m_AlphaKeys[n - 1].time) alpha = m_AlphaKeys[n - 1].alpha;
                else
                {
                    int i = 1;
                    while (m_AlphaKeys[i].time < time) i++;
                    GradientAlphaKey a = m_AlphaKeys[i - 1], b = m_AlphaKeys[i];
                    alpha = Mathf.Lerp(a.alpha, b.alpha, (time - a.time) / (b.time - a.time));
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
