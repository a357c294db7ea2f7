/*
 * Declares an empty MonoBehaviour that carries no fields or behaviour.
 */
using UnityEngine;

public class NetworkDiscovery : MonoBehaviour
{
}
