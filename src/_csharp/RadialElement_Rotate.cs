/*
 * Spins its object every frame by degreesPerSecond, by default 90 degrees per second about Y.
 */
using UnityEngine;

public class RadialElement_Rotate : MonoBehaviour
{
    public Vector3 degreesPerSecond = new Vector3(0, 90, 0);

    public Vector3 DegreesPerSecond { set { degreesPerSecond = value; } }

    void Update()
    {
        transform.Rotate(degreesPerSecond * Time.deltaTime);
    }
}
