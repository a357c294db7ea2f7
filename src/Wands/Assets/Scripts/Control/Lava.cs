/*
 * Starts the attached AudioSource playing 3.5 seconds after Start.
 */
using UnityEngine;

public class Lava : MonoBehaviour {
    void Start () {
        Invoke("StartSound", 3.5f); 
    }

    void StartSound () {
        GetComponent<AudioSource>().Play();
    }
}
