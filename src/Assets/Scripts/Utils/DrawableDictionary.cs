/*
 * Declares an empty abstract base type.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public abstract class DrawableDictionary
    {
    }
}
