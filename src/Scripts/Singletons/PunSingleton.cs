/*
 * Gives each PunBehaviour subclass a static Instance, found in the scene on first use and then
 * cached.
 */
using Photon;

public abstract class PunSingleton<T> : PunBehaviour where T : PunSingleton<T>
{
    protected static T sm_instance;

    public static T Instance
    {
        get
        {
            if (sm_instance == null)
                sm_instance = FindObjectOfType<T>();
            
            return sm_instance;
        }
    }
}
