/*
 * Connects to the Photon cloud in the US region when the scene starts, then joins the lobby once
 * the master server connection succeeds.
 */
using UnityEngine;
using Photon;
using Assets.Scripts.Network;
using Galvivio.Framework.Logging;

public class NetworkBasement : NetworkMain {
	private static readonly Galvivio.Framework.Logging.Logger Log = L.O.G(typeof(NetworkBasement));
	
	#region Unity Methods
	protected void Start () {
		ConnectToServer( CloudRegionCode.us );
	}
	#endregion
	
	
	#region Photon Callback Methods
	public override void OnConnectedToMaster () {
		Log.Debug("TEMP");
		PhotonNetwork.JoinLobby ();
	}
	#endregion
}
