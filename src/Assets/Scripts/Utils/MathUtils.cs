using UnityEngine;

public static class MathUtils
{
    public static Vector3 GetMidPoint(Vector3 a, Vector3 b)
    {
        return (a + b) * 0.5f;
    }

    public static Vector3 GetMidPoint(Transform a, Transform b)
    {
        return GetMidPoint(a.position, b.position);
    }

    /// <summary>Hermite ease of t in [0, 1]: 3t^2 - 2t^3.</summary>
    public static float SmoothStep(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * (3f - 2f * t);
    }

    /// <summary>Perlin's smoother step of t in [0, 1]: 6t^5 - 15t^4 + 10t^3.</summary>
    public static float SmootherStep(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * t * (t * (t * 6f - 15f) + 10f);
    }

    /// <summary>Distance on the horizontal (x, z) plane.</summary>
    public static float Distance2D(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    /// <summary>Whether a and b differ by no more than tolerance.</summary>
    public static bool AlmostEquals(this float a, float b, float tolerance)
    {
        return Mathf.Abs(a - b) <= tolerance;
    }
}
