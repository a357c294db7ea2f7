using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// Functions in here should always work both offline and online. Make sure they do
/// </summary>
public class NetworkUtils
{
	/// <summary>
	/// Returns true if player is both connected and is in a room
	/// </summary>
	public static bool ConnectedToGame
	{
		get
		{
			return PhotonNetwork.connected && PhotonNetwork.room != null;
		}
	}

	/// <summary>
	/// Instantiates a prefab from a given path. This prefab will be owned by this client, will determine if to be owned by scene or not by caller
	/// </summary>
	public static GameObject Instantiate(string path, Vector3 pos, Quaternion rot, int group = 0, object[] data = null)
	{
		GameObject go = null;
		// Offline, the prefab is looked up through GameObjectLoader instead, and null is returned
		// if the path finds nothing.
		if (ConnectedToGame)
		{
			// A null data array uses the overload that takes no instantiation data.
			if (data != null)
			{
				go = PhotonNetwork.Instantiate(path, pos, rot, group, data);
			}
			else
			{
				go = PhotonNetwork.Instantiate(path, pos, rot, group);
			}
		}
		else
		{
			//Simulate PhotonView in offline mode
			if (GameObjectLoader.GetGameObject(path) != null)
			{
				go = MonoBehaviour.Instantiate(GameObjectLoader.GetGameObject(path), pos, rot);
			}
		}
		return go;
	}

	public static GameObject InstantiateSceneObject(string path, Vector3 pos, Quaternion rot, int group, object[] data)
	{
		GameObject go = null;
		if (ConnectedToGame)
		{
			go = PhotonNetwork.InstantiateSceneObject(path, pos, rot, group, data);
		}
		else
		{
			//Simulate PhotonView in offline mode
			if (GameObjectLoader.GetGameObject(path) != null)
			{
				go = MonoBehaviour.Instantiate(GameObjectLoader.GetGameObject(path), pos, rot);
			}
		}
		return go;
	}

	public static void DestroyObject(PhotonView view)
	{
		if (view == null)
		{
			return;
		}

		if (ConnectedToGame)
		{
			// The master client takes ownership of views it does not own so it can destroy them;
			// any other client only destroys views it owns and does nothing otherwise.
			if (!view.isMine && PhotonNetwork.isMasterClient)
			{ 
				view.TransferOwnership(PhotonNetwork.player);
			}
			if (view.isMine)
			{
				PhotonNetwork.Destroy(view);
			}
		}
		else
		{
			// Offline there is no network owner, so the object is destroyed locally.
			if (view.gameObject != null)
			{
				MonoBehaviour.Destroy(view.gameObject);
			}
		}
	}
}
