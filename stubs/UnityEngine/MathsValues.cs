// Stand-in for the Unity engine's maths value types (colour, rectangles, bounds, rays, planes, layer
// masks, curves, gradients, random numbers), written for this project so its scripts can run without
// Unity. Only the members the scripts use.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);

        // All four channels, t clamped to [0, 1].
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        // Scales all four channels, alpha too.
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }

    // Screen rectangle: x, y is its corner, width and height its size.
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    // Axis-aligned box, kept as a centre and half-size.
    public struct Bounds
    {
        Vector3 m_center;
        Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 center => m_center;
        public Vector3 extents => m_extents;

        /// <summary>The world box around a local box (centre c, half extents h) carried through the matrix m.</summary>
        internal static Bounds AroundBox(Matrix4x4 m, Vector3 c, Vector3 h)
        {
            Vector3 lo = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 hi = -lo;
            for (int i = 0; i < 8; i++)
            {
                Vector3 w = m.MultiplyPoint3x4(new Vector3(
                    c.x + ((i & 1) == 0 ? -h.x : h.x),
                    c.y + ((i & 2) == 0 ? -h.y : h.y),
                    c.z + ((i & 4) == 0 ? -h.z : h.z)));
                lo = Vector3.Min(lo, w);
                hi = Vector3.Max(hi, w);
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        public Vector3 size => m_extents * 2f;
        public Vector3 min => m_center - m_extents;
        public Vector3 max => m_center + m_extents;

        // The point of the box nearest to p (p itself when inside).
        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
        }

        // Grows to contain the point.
        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
            hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            m_extents = (hi - lo) * 0.5f;
            m_center = lo + m_extents;
        }

        // Grows to contain the other box.
        public void Encapsulate(Bounds other)
        {
            Encapsulate(other.min);
            Encapsulate(other.max);
        }
    }

    public struct Ray
    {
        Vector3 m_origin;
        Vector3 m_direction;

        // The direction is stored normalized.
        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin => m_origin;
        public Vector3 direction => m_direction;

        public Vector3 GetPoint(float distance) => m_origin + m_direction * distance;
    }

    // The points p with Dot(normal, p) + distance == 0.
    public struct Plane
    {
        Vector3 m_normal;
        float m_distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_normal = inNormal.normalized;
            m_distance = -Vector3.Dot(m_normal, inPoint);
        }

        // enter is the distance along the ray to the plane; false when the ray is parallel to it
        // (enter 0) or the plane is behind the ray's origin.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, m_normal);
            float toPlane = -Vector3.Dot(ray.origin, m_normal) - m_distance;
            if (Math.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    // A set of layers, one bit per layer.
    public struct LayerMask
    {
        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int bits) => new LayerMask { m_Mask = bits };
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Keys in time order; Evaluate interpolates linearly between neighbouring keys and holds the end
    // values outside them.
    public class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_keys, (p, q) => p.time.CompareTo(q.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            if (time >= m_keys[n - 1].time) return m_keys[n - 1].value;
            for (int i = 1; i < n; i++)
            {
                Keyframe b = m_keys[i];
                if (time <= b.time)
                {
                    Keyframe a = m_keys[i - 1];
                    float span = b.time - a.time;
                    if (span <= 0f) return b.value;
                    return a.value + (b.value - a.value) * ((time - a.time) / span);
                }
            }
            return m_keys[n - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Keeps its colour and alpha keys.
    public class Gradient
    {
        GradientColorKey[] m_colorKeys = new GradientColorKey[0];
        GradientAlphaKey[] m_alphaKeys = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_colorKeys = colorKeys == null ? new GradientColorKey[0] : (GradientColorKey[])colorKeys.Clone();
            m_alphaKeys = alphaKeys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])alphaKeys.Clone();
        }
    }

    // Random numbers from a fixed seed, so every run of the game draws the same sequence.
    public static class Random
    {
        const int Seed = 12345;
        static System.Random s_rng = new System.Random(Seed);

        internal static void ResetSeed() { s_rng = new System.Random(Seed); }

        // Uniform in [0, 1], both ends included.
        public static float value => (float)(s_rng.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        // Uniform between min and max, both included.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // Uniform in [min, max); min when they are equal; in (max, min] when max is below min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + s_rng.NextInt64((long)maxExclusive - minInclusive));
            if (maxExclusive < minInclusive)
                return (int)(minInclusive - s_rng.NextInt64((long)minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
