/*
 * Sends form posts and fetches text over HTTP with UnityWebRequest coroutines, so it needs an
 * active MonoBehaviour. Posting happens only when NetworkMain.ConnectionType is Release. Fetching
 * has no such check and hands the response body, or an empty string on error, to a callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ServerBridge : MonoBehaviour
{
    public delegate void Callback(string text);
    protected static Callback receiveCallback;

    //Client sends data to server
    public void SendToServer(string url, string name, string data)
    {
        if (NetworkMain.ConnectionType != NetworkMain.ConnectionTypes.Release) return;
        StartCoroutine(SendString(url, name, data));
    }

    public void SendToServer(ServerCommands cmd, string name, string data)
    {
        if (NetworkMain.ConnectionType != NetworkMain.ConnectionTypes.Release) return;
        StartCoroutine(SendString(GetURL(cmd), name, data));
    }

    IEnumerator SendString(string url, string name, string data)
    {
        WWWForm form = new WWWForm();
        form.AddField(name, data);

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        // The response is not inspected; the coroutine only waits for the request to finish.
        yield return www.Send();
    }

    //Get data from server
    public void GetTextFromServer(ServerCommands cmd, Callback callback)
    {
        // The callback passes through a static field. GetText copies it before its first yield, so
        // a later call replacing the field does not redirect this request's result.
        receiveCallback = callback;
        StartCoroutine(GetText(GetURL(cmd)));
    }

    IEnumerator GetText(string url)
    {
        Callback callback = receiveCallback;
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();

        if (www.isError)
        {
            if (callback != null) callback(string.Empty);
        }
        else
        {
            string message = www.downloadHandler.text;

            if (callback != null) callback(message);
        }
    }

    string GetURL(ServerCommands cmd)
    {
        switch (cmd)
        {
            case ServerCommands.NetworkVersion:
                return "http://api.duelserver.example/v1/networkversion.txt";

            case ServerCommands.MatchInfo:
                return "http://api.duelserver.example/v1/matches";

            default:
                // Commands without a mapping give an empty URL.
                return string.Empty;
        }
    }

    public enum ServerCommands
    {
        NetworkVersion,
        MatchInfo
    }
}
