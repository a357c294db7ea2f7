/*
 * Gives subclasses a scene-found, cached static Instance; a null result is searched for again on
 * the next access.
 */
using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour
	where T : MonoSingleton<T>
{
	protected static T sm_instance = null;
	public static T Instance
	{
		get
		{
			if (sm_instance == null)
				sm_instance = GameObject.FindObjectOfType<T>();

			return sm_instance;
		}
	}
	
	protected MonoSingleton() { }
}
