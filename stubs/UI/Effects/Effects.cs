// Stand-in for the camera and particle effects Beautify, FXAA and MagicalFX: inert components the code switches on and off.
using UnityEngine;

namespace BeautifyEffect
{
    public class Beautify : MonoBehaviour
    {
    }
}

namespace MagicalFX
{
    public class FX_Rotation : MonoBehaviour
    {
    }
}

public class FXAA : MonoBehaviour
{
}
