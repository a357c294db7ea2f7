/*
 * An empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
 */
using Assets.Scripts.Enums;
using UnityEngine;

namespace Assets.Scripts.Player
{
    public class CribController : MonoBehaviour
    {
        
    }
}
