// Stand-in for Steamworks.NET's SteamManager sample component: starts the Steam API stand-in when added.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get; private set; }

    private void Awake()
    {
        Initialized = SteamAPI.Init();
    }

    private void OnDestroy()
    {
        if (Initialized)
        {
            SteamAPI.Shutdown();
        }

        Initialized = false;
    }
}
