/*
 * Sends and fetches text over HTTP through coroutines run on this MonoBehaviour. Sends post a
 * single form field and are skipped unless NetworkMain reports a Release or Beta connection type.
 * Fetches run for any connection type and pass the response body, or an empty string on a network
 * error, to the given callback. GetURL maps each command to a fixed endpoint.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Enums;

namespace Assets.Scripts.Network
{
	/// <summary>
	/// Instance of MonoBehaviour that is a connection between the server functions and the server.
	/// This uses HTTP for communication, you can only GET and POST with html
	/// </summary>
	public class ServerBridge : MonoBehaviour
	{
		/// <summary>
		/// Overwritten by every fetch, but GetText calls the callback passed to it, so overlapping
		/// fetches each reach their own callback.
		/// </summary>
		protected static Callback receiveCallback;
		public delegate void Callback(string text);

		public enum ServerCommands
		{
			NetworkVersion = 0,
			MatchInfo = 1,
			Eula = 2,
		}

		public void SendToServer(string url, string name, string data)
		{
			if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Release, ConnectionType.Beta))
			{
				return;
			}
			StartCoroutine(SendString(url, name, data));
		}

		public void SendToServer(ServerCommands cmd, string name, string data)
		{
			if (!NetworkMain.IsExpectedConnectionType(ConnectionType.Release, ConnectionType.Beta))
			{
				return;
			}
			StartCoroutine(SendString(GetURL(cmd), name, data));
		}

		private IEnumerator SendString(string url, string name, string data)
		{
			WWWForm form = new WWWForm();
			form.AddField(name, data);
			var www = UnityWebRequest.Post(url, form);
			// The request is only awaited; its result and any error are not read.
			yield return www.Send();
		}

		public void GetTextFromServer(ServerCommands cmd, Callback callback)
		{
			receiveCallback = callback;
			StartCoroutine(GetText(GetURL(cmd), callback));
		}

		public void GetTextFromServer(string url, Callback callback)
		{
			receiveCallback = callback;
			StartCoroutine(GetText(url, callback));
		}

		private IEnumerator GetText(string url, Callback callback)
		{
			Callback activeCallback = callback;
			var www = UnityWebRequest.Get(url);
			yield return www.Send();
			// Only transport failures take this branch; an HTTP error status such as 404 still
			// goes to the else branch, and its body reaches the callback.
			if (www.isNetworkError)
			{
				if (activeCallback != null)
				{
					activeCallback(string.Empty);
				}
			}
			else
			{
				string data = www.downloadHandler.text;
				if (activeCallback != null)
				{
					activeCallback(data);
				}
			}
		}

		private string GetURL(ServerCommands cmd)
		{
			switch (cmd)
			{
				case ServerCommands.NetworkVersion:
					{
						return "http://api.gamebackend.example/v1/networkversion.txt";
					}
				case ServerCommands.MatchInfo:
					{
						return "http://api.gamebackend.example/v1/matches";
					}
				case ServerCommands.Eula:
					{
						return "http://api.gamebackend.example/v1/eula.txt";
					}
			}
			// A command value outside the three cases gives an empty URL.
			return string.Empty;
		}
	}
}
