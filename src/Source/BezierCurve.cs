using UnityEngine;

/// <summary>
/// The BezierCurve device takes advantage of the Bezier static class to define a bezier curve for the level designer.
/// This component allows repositionable game objects drawble via the editor view that with help from the drawer script, can
/// display a VFX path from point A to B. Also allows the developer to retrieve positions/ count length/ velocities/ directions
/// along a curve. 
/// 
/// See the following forum thread for excellent information on creating & using a quadratic bezier path
/// http://forum.unity3d.com/threads/designing-a-2d-level-with-unity.117270/
/// </summary>
public class BezierCurve : MonoBehaviour
{
    /// The points contained in a bezier curve are made up of the following (in this exact order):
    ///  p0 - start point
    ///  p1 - anchor
    ///  p2 - end point
    public Vector3[] m_points;
    
    #region Instanced Methods
    /// <summary>
    /// Sets the points of our bezier curve with a three index array. All points must literally be different!
    /// </summary>
    public void SetPoints(Vector3[] points)
    {
        // Arrays of any other length are ignored without error. The caller's array is stored by
        // reference, so later edits to it move the curve.
        if (points.Length != 3)
            return;

        m_points = points;
    }

    /// <summary>
    /// Resets the bezier curve position
    /// </summary>
    public void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor, placing three
        // points along local x.
        m_points = new[]
        {
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f)
        };
    }

    /// <summary>
    /// Returns a point n units along a curve. Clean here means that the point is relative
    /// to the bezier curve's current position, therefore it can be thought of as a clean offset.
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    public Vector3 GetCleanPoint(float t)
    {
        // m_points must hold at least three entries, or indexing throws. The result is in local
        // space.
        return Bezier.GetPoint(
                    m_points[0],
                    m_points[1],
                    m_points[2],
                    t);
    }

    /// <summary>
    /// Returns a point n units along a curve.
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    public Vector3 GetPoint(float t)
    {
        // TransformPoint applies this transform's position, rotation and scale, giving a
        // world-space point.
        return transform.TransformPoint(Bezier.GetPoint(
            m_points[0],
            m_points[1],
            m_points[2],
            t));
    }

    /// <summary>
    /// Tells you the length of the curve when implementing using a straight, simple approximation.
    /// </summary>
    public float GetLength()
    {
        // Measured on the local points, so this transform's scale is not included.
        return Bezier.GetSimpleBezierLength(
                    m_points[0],
                    m_points[1],
                    m_points[2]);
    }

    /// <summary>
    /// Returns the rate of change n units along a curve from a currentPos vector. Useful for performing 
    /// calculus or getting the velocity of an item along a curve.
    /// </summary>
    /// <param name="currentPos">A position that is tested against for a velocity calculation</param>
    /// <param name="t">The unit distance along the bezier curve</param>
    public float GetLength(Vector3 currentPos, float t)
    {
        // Distance in world space from currentPos to the point at t.
        return Vector3.Distance(currentPos, GetPoint(t));
    }

    /// <summary>
    /// Returns the velocity n units along a curve.
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    public Vector3 GetVelocity(float t)
    {
        // Subtracting transform.position removes the translation, leaving the tangent rotated and
        // scaled into world space.
        return transform.TransformPoint(Bezier.GetFirstDerivative(
            m_points[0],
            m_points[1],
            m_points[2],
            t)) - transform.position;
    }

    /// <summary>
    /// Returns the normalized instanced position of the bezier curve n units along a curve.
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    public Vector3 GetDirection(float t)
    {
        // Normalizing discards the speed, leaving only the heading at t.
        return GetVelocity(t).normalized;
    }
    #endregion
}
