using UnityEngine;

/// <summary>
/// The BezierFollower parent class allows the architecture of bezier mechanics to be inherited 
/// from component class to component class. Child classes will be required to retrieve bezier points 
/// to initialize a path for the owning game object.
/// </summary>
public abstract class BezierFollower : Photon.PunBehaviour
{
    private float m_bezierLength;
    /// <summary>
    /// Starts as three zero vectors, so P0 to P2 can be read before any points are set.
    /// </summary>
    private Vector3[] m_points = new Vector3[3];

    /// The points contained in a bezier curve are made up of the following (in this exact order):
    ///  p0 - start point
    ///  p1 - anchor
    ///  p2 - end point
    
    #region Properties
    public float BezierLength { get { return m_bezierLength; } }
    protected Vector3 P0 { get { return m_points[0]; } }
    protected Vector3 P1 { get { return m_points[1]; } }
    protected Vector3 P2 { get { return m_points[2]; } }
    /// <summary>
    /// This returns the internal array. Writing through it moves the curve but leaves BezierLength
    /// unchanged.
    /// </summary>
    public Vector3[] Points { get { return m_points; } }
    #endregion

    #region Instanced Methods
    /// <summary>
    /// Sets the points of our bezier curve with a three index array. Points don't have to be different, nor does any other
    /// aspect of a bezier curve have to be perfect. This is because this version treats the curve as an incomplete array, essentially
    /// having no firm concept of a curve inherently
    /// </summary>
    public void SetBezierPointsAndLength(Vector3[] points)
    {
        // Any other length is ignored and the old points stay.
        if (points.Length != 3)
            return;

        SetBezierPointsAndLength(points[0], points[1], points[2]);
    }

    /// <summary>
    /// Sets the points of our bezier curve from three vector3's.
    /// </summary>
    public void SetBezierPointsAndLength(Vector3 p0, Vector3 p1, Vector3 p2)
    {
        // A new array is built from the values, so the caller's array is not kept.
        m_points = new[] {p0, p1, p2};

        // Calculate a 'rough' & hopefully rarely-made bezier curve length
        m_bezierLength = Bezier.GetSimpleBezierLength(p0, p1, p2);
    }

    /// <summary>
    /// Resets the bezier curve to a zero length position.
    /// </summary>
    public void Reset()
    {
        // BezierLength keeps its previous value here.
        m_points = new[] { Vector3.zero, Vector3.zero, Vector3.zero };
    }

    /// <summary>
    /// Returns a point t units along the curve
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    public Vector3 GetPoint(float t)
    {
        // The points are used as given, with no transform applied, so they are already in the
        // space of currentPos.
        return Bezier.GetPoint(
                    P0,
                    P1,
                    P2,
                    t);
    }

    /// <summary>
    /// Returns the rate of change from our object vector toward a bezier curve vector t units along a curve.
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    /// <param name="currentPos">The currentPosition of the owner object of this class to test against for potential rate change</param>
    public float GetLength(Vector3 currentPos, float t)
    {
        // Straight-line distance from currentPos to the curve point, not a length measured along
        // the curve.
        return Vector3.Distance(currentPos, GetPoint(t));
    }

    /// <summary>
    /// Returns the velocity n units along a curve from a currentPos vector
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    /// <param name="currentPos">The currentPosition of the owner object of this class to test against for potential velocity</param>
    public Vector3 GetVelocity(Vector3 currentPos, float t)
    {
        // Gives the same result as Bezier.GetVelocity: the offset from currentPos to the curve
        // point.
        return Bezier.GetPoint(
                    P0,
                    P1,
                    P2,
                    t) - currentPos;
    }

    /// <summary>
    /// Returns the direction from a starting point on a curve offset by n units along the curve from a currentPos vector.
    /// Essentially this returns a normalized direction for use in various movement and VFX operations. Result of this
    /// normalized direction will be a vector directed from the owning object to a point t units along the curve.
    /// </summary>
    /// <param name="t">The unit distance along the bezier curve</param>
    /// <param name="currentPos">The currentPosition of the owner object of this class to test against for potential direction</param>
    public Vector3 GetDirection(Vector3 currentPos, float t)
    {
        return GetVelocity(currentPos, t).normalized;
    }
    #endregion
}
