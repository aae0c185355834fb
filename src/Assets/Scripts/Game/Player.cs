using UnityEngine;

// one per player in the room, created by its owner and joined to the game's slots
[RequireComponent(typeof(PhotonView))]
public class Player : Photon.MonoBehaviour {

	// the chat colour of each slot
	static readonly Color[] colors = { new Color(0f, 1f, 1f), new Color(0f, 1f, 0f), new Color(1f, 0.92f, 0.016f), new Color(1f, 0f, 1f) };

	public static Player localPlayer;

	private int slot;

	public bool ready { get; private set; }
	public bool muted { get; set; }
	public PhotonPlayer photonPlayer { get; private set; }

	// creates the local player's network object for that slot
	public static void Initialize(int slot)
	{
		PhotonNetwork.Instantiate("Game/Player", Vector3.zero, Quaternion.identity, 0, new object[] { slot });
	}

	void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		photonPlayer = photonView.owner;
		// slot comes from the instantiation data sent by Initialize and indexes colors, so it must
		// be 0 to 3.
		slot = (int)photonView.instantiationData[0];
		// Without a Photon name the label uses the 1-based slot, e.g. slot 0 gives "Player 1".
		name = string.IsNullOrEmpty(photonPlayer.name) ? "Player " + (slot + 1) : photonPlayer.name;
		// the room's owner is ready from the start: the lobby waits for the others
		ready = photonPlayer.isMasterClient;

		if (photonView.isMine)
			localPlayer = this;

		Game.AddPlayer(this, slot);
	}

	public static Player PlayerFor(PhotonPlayer p)
	{
		foreach (var player in FindObjectsOfType<Player>()) {
			if (player.photonPlayer == p)
				return player;
		}
		return null;
	}

	// the local player's ready flag
	public static bool Ready {
		// False while there is no local player yet, and setting it is then ignored.
		get { return localPlayer && localPlayer.ready; }
		set {
			if (localPlayer)
				localPlayer.SetReady (value);
		}
	}

	// the callsign, kept in the player prefs
	public static string LocalPlayerName {
		get { return PlayerPrefs.GetString ("callsign", string.Empty); }
		set {
			PlayerPrefs.SetString ("callsign", value);
			PlayerPrefs.Save ();
			PhotonNetwork.player.name = value;
		}
	}

	public void SetReady(bool r)
	{
		// AllBuffered keeps the last call in the room, so players who join later still receive the
		// current ready state.
		photonView.RPC ("RPC_SetReady", PhotonTargets.AllBuffered, r);
	}

	[PunRPC]
	void RPC_SetReady(bool r)
	{
		ready = r;
	}

	public void Kick()
	{
		PhotonNetwork.CloseConnection (photonPlayer);
	}

	// removes a player that left from the game
	public void Destroy()
	{
		Game.RemovePlayer (this);
		Destroy (gameObject);
	}

	public bool IsMe {
		get { return photonView.isMine; }
	}

	public Color color {
		// colors has four entries, so a slot outside 0 to 3 throws here.
		get { return colors [slot]; }
	}
}
