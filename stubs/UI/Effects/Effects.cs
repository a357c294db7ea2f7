// Stand-in for the particle effects of MagicalFX: an inert component the code switches on and off.
using UnityEngine;

namespace MagicalFX
{
    public class FX_Rotation : MonoBehaviour
    {
    }
}
