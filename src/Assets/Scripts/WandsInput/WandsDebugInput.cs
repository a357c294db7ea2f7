/*
 * An empty Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Assets.Scripts.WandsInput
{
    public class WandsDebugInput : MonoBehaviour
    {
    }
}
