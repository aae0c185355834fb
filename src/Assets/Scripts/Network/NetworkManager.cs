using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkManager : Photon.PunBehaviour
{
	private static NetworkManager instance;
	/// <summary>
	/// Passed to ConnectUsingSettings, so only clients with the same version string are matched
	/// together.
	/// </summary>
	public string versionNumber;

	private static bool offlineMode;

	private static Coroutine waitCorot;
	private float waitTime = 2.0f;

	void Awake()
	{
		// The first instance wins; copies created by reloading a scene destroy themselves.
		if(instance)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;

		// Milliseconds, so 30000 is 30 seconds of silence before a disconnect.
		PhotonNetwork.networkingPeer.DisconnectTimeout = 30000;

		DontDestroyOnLoad(gameObject);
		Connect();
	}

	public override void OnJoinedLobby()
	{
		Debug.Log("Connected to lobby: " + PhotonNetwork.lobby);

		// if not in offline mode, show the status message
		if(!offlineMode) StatusPanel.ShowMessage("Connection established!");
	}

	/// <summary>Called when the connection to the Photon Cloud failed.</summary>
	/// <remarks>
	/// Some reasons for connection issues (all of which you can set): 
	/// DisconnectCause.DnsExceptionOnConnect, DisconnectCause.ClientTimeout or DisconnectCause.ExceptionOnConnect.
	/// When the connection fails this way, doing another Connect is not sane. 
	/// Check the network connection and use a fallback server.
	/// See PhotonNetwork.ConnectToBestCloudServer or
	/// PhotonNetwork.ConnectToNameServer for exmaple code to connect to another
	/// machine or a non-default port.
	/// </remarks>
	public override void OnConnectionFail(DisconnectCause cause)
	{
		Debug.Log("ConnectionFailed! DisconnectCause: "+cause);
	}

	/// <summary>Called if a connect call to the Photon server failed before the connection was established, followed by a call to OnDisconnectedFromPhoton().</summary>
	/// <remarks>
	/// If this happens, the reason should be logged and the client should use some fallback functionality.
	/// See remarks of OnConnectionFail, too.
	/// </remarks>
	public override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		Debug.Log("OnFailedToConnect! DisconnectCause: "+cause);
	}

	public override void OnDisconnectedFromPhoton()
	{
		Debug.Log("OnDisconnectedFromPhoton");

		// No retry in offline mode, because the OfflineMode setter's own Disconnect lands here,
		// and none while a connect is already underway.
		if(!offlineMode && !connecting)
		{
			string retryStr = "Retrying in " + waitTime + " seconds";
			StatusPanel.ShowMessage("Connection error. " +
									"Please check your Internet connection. " +
									retryStr, StatusMessageType.ERROR, 1.0f);

			// Kept so that switching to offline mode can cancel a pending retry.
			waitCorot = StartCoroutine( WaitToReconnect() );
		}
	}

	/// <summary>Use this function to attempt to connect to Photon. Uses the current version number.</summary>
	public static void Connect()
	{
		// Not connected starts a connect, connected outside a lobby rejoins the lobby, and ready
		// only reports status.
		if(!connected)
		{
			StatusPanel.ShowMessage("Establishing connection...", StatusMessageType.NORMAL, 0.0f);

			// Set before connecting so other players see this name.
			PhotonNetwork.player.name = Player.LocalPlayerName;
			PhotonNetwork.autoJoinLobby = true;
			PhotonNetwork.ConnectUsingSettings(instance.versionNumber);
		}
		else if(connected && !ready)
		{
			// Called to reset lobby connection after error
			PhotonNetwork.LeaveRoom();
			PhotonNetwork.JoinLobby();
		}
		else if(ready)
		{
			StatusPanel.ShowMessage("Connection established!");
		}
	}

	/// <summary>
	/// Sets the OfflineMode.
	/// </summary>
	/// <value>The offline mode.</value>
	public static bool OfflineMode
	{
		set 
		{
			// Set before Disconnect so OnDisconnectedFromPhoton sees offline mode and skips the
			// retry.
			offlineMode = value;
			if(offlineMode)
			{
				if(waitCorot != null)
				{
					instance.StopCoroutine(waitCorot);
					waitCorot = null;
				}

				PhotonNetwork.Disconnect();
				PhotonNetwork.offlineMode = true;
			}
			else
			{
				PhotonNetwork.offlineMode = false;
				NetworkManager.Connect();
			}
		}
		get { return offlineMode; }
	}

	IEnumerator WaitToReconnect()
	{
		yield return new WaitForSeconds (waitTime);
		// Waits run 2, 4, 8, 16, 16… seconds, and the value carries over to later disconnects.
		waitTime *= 2.0f;
		waitTime = Mathf.Clamp (waitTime, 2.0f, 16.0f);
		NetworkManager.Connect();
	}

	/******************** Public Accessors ***********************/
	#region Publics

	public static bool connected
	{
		get { return PhotonNetwork.connectedAndReady; }
	}

	public static bool ready
	{
		// Also requires the lobby, which is why Connect has a connected-but-not-ready branch.
		get { return (PhotonNetwork.connectedAndReady && PhotonNetwork.insideLobby); }
	}

	public static bool connecting
	{
		get {
			return PhotonNetwork.connectionState == ConnectionState.Connecting;
		}
	}

	public static string Version
	{
		get { return instance.versionNumber; }
	}

	#endregion
}
