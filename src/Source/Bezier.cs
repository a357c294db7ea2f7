 using UnityEngine;

/// <summary>
/// Bezier is a class with static functions related to quadratic bezier curves. It is essentially
/// a library of functions that allow you to make operations from certain t values along a curve. 
/// These operations will return positions, velocities, directions, or lengths.
/// </summary>
public class Bezier
{
    #region Static Methods
    /// <summary>
    /// Returns the position n units along a curve. This version uses world points.
    /// </summary>
    /// <param name="p0">The world position of the first bezier point</param>
    /// <param name="p1">The world position of the second bezier anchor</param>
    /// <param name="p2">The world position of the third bezier point</param>
    /// <param name="t">The unit distance along the bezier curve</param>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        // The clamp keeps the point on the segment from p0 to p2, so t = 1.5 returns p2.
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        // Quadratic Bernstein form. At t = 0.5 this is 0.25·p0 + 0.5·p1 + 0.25·p2.
        return
            oneMinusT * oneMinusT * p0 +
            2f * oneMinusT * t * p1 +
            t * t * p2;
    }

    /// <summary>
    /// Tells you the rate of change n units along a curve. Useful for performing calculus or getting
    /// the velocity of an item along a curve.
    /// </summary>
    /// <param name="p0">The world position of the first bezier point</param>
    /// <param name="p1">The world position of the second bezier anchor</param>
    /// <param name="p2">The world position of the third bezier point</param>
    /// <param name="t">The unit distance along the bezier curve</param>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        // Unlike GetPoint, t is not clamped here. At t = 0 the tangent is 2(p1 − p0), and at t = 1
        // it is 2(p2 − p1).
        return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
    }

    /// <summary>
    /// Returns the velocity n units along a curve from a currentPos vector.
    /// </summary>
    /// <param name="p0">The world position of the first bezier point</param>
    /// <param name="p1">The world position of the second bezier anchor</param>
    /// <param name="p2">The world position of the third bezier point</param>
    /// <param name="currentPos">A position that is tested against for a velocity calculation</param>
    /// <param name="t">The unit distance along the bezier curve</param>
    public static Vector3 GetVelocity(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 currentPos, float t)
    {
        // This is the offset from currentPos to the curve point, not the curve's derivative.
        return GetPoint(p0, p1, p2, t) - currentPos;
    }

    /// <summary>
    /// Returns the direction from a starting point on a curve offset by n units along the curve from a currentPos vector.
    /// </summary>
    /// <param name="p0">The world position of the first bezier point</param>
    /// <param name="p1">The world position of the second bezier anchor</param>
    /// <param name="p2">The world position of the third bezier point</param>
    /// <param name="currentPos">A position that is tested against for a direction calculation</param>
    /// <param name="t">The unit distance along the bezier curve</param>
    public static Vector3 GetDirection(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 currentPos, float t)
    {
        // The result is a zero vector when currentPos lies on that point.
        return GetVelocity(p0, p1, p2, currentPos, t).normalized;
    }

    /// <summary>
    /// Returns a simple approximation of the length of a bezier. This version uses world points.
    /// </summary>
    /// <param name="p0">The world position of the first bezier point</param>
    /// <param name="p1">The world position of the second bezier anchor</param>
    /// <param name="p2">The world position of the third bezier point</param>
    public static float GetSimpleBezierLength(Vector3 p0, Vector3 p1, Vector3 p2)
    {
        // Length of the control polygon. It is never shorter than the real arc. For (0,0), (1,1),
        // (2,0) it gives about 2.83.
        return (Vector3.Distance(p0, p1) + Vector3.Distance(p1, p2));
    }
    #endregion
}
