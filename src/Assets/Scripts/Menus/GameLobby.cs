/*
 * Runs a networked game lobby. Each FixedUpdate copies every player slot's open or closed state
 * and occupant from Game into playerPanels, relabels the start button and redraws the expansion
 * icons when Game swaps its expansion list. The master client starts the game once all players are
 * ready, while other clients use the same button to toggle their own ready flag. Quit and Back set
 * nextMenu and leave the room; OnLeftRoom then sets exitting, which halts the per-tick refresh,
 * and animates out.
 */
using UnityEngine;
using System.Collections.Generic;


public class GameLobby : Menu
{
	public RectTransform expansionsContainer;
	public UnityEngine.UI.Text startButtonText;
	public UnityEngine.UI.Button startButton;
	public ChatPanel chatPanel;
	public AudioClip chatSound;
	public UnityEngine.UI.Image expIconPrefab;
	
	private List<Expansion> expansions;
	public List<LobbyPlayerPanel> playerPanels = new List<LobbyPlayerPanel>();
	private List<UnityEngine.UI.Image> expImgs = new List<UnityEngine.UI.Image>();

	/// <summary>
	/// Set once the room is left, so FixedUpdate stops reading player state during the exit
	/// animation.
	/// </summary>
	private bool exitting;
	private bool endedChatInput;
	/// <summary>
	/// Taken from the chat field's end-edit event. When set, the next Escape press only clears it
	/// instead of leaving the lobby, so cancelling chat input with Escape does not also back out.
	/// </summary>
	private bool wasCancelled;

	protected override void Awake()
	{
		base.Awake();
		chatPanel.OnNewMessage += delegate {
			SoundManager.Play(chatSound);	
		};
		chatPanel.chatInput.onEndEdit.AddListener(
			delegate(string s) {
				endedChatInput = true;
				wasCancelled = chatPanel.chatInput.wasCanceled;
			}
		);

		// playerPanels must be in slot order. ToggleSlot uses a panel's index in this list as the
		// slot number, and FixedUpdate pairs panel i with players[i].
		foreach(LobbyPlayerPanel lp in playerPanels)
		{
			lp.Toggled += ToggleSlot;
		}
	}

	void OnEnable()
	{
		expansions = Game.instance.Expansions;
		UpdateExpansions();
		exitting = false;
		nextMenu = string.Empty;
	}

	//####################################################################
	
	public override void OnButtonClick(string buttonName)
	{
		if(buttonName == "QuitGame")
		{
			nextMenu = "NewGame";
			PhotonNetwork.LeaveRoom();
		}
		if(buttonName == "StartGame")
		{
			if(PhotonNetwork.isMasterClient)
			{
				// The master refuses to start until every player is ready, and it disables the
				// button before calling Game.StartGame.
				if(!Game.PlayersReady)
				{
					return;
				}
				Debug.Log("Initializing...");
				StatusPanel.ShowMessage("Initializing...");
				nextMenu = string.Empty;
				startButton.interactable = false;
				Game.StartGame();
			}
			else
			{
				Player.Ready = !Player.Ready;
			}
		}
	}
	
	void OnLeftRoom()
	{
		Debug.Log("OnLeftRoom");
		nextMenu = "NewGame";
		exitting = true;
		AnimateExit();
	}
	
	void FixedUpdate()
	{
		if(exitting)
		{
			return;
		}

		if(!Player.localPlayer)
		{
			return;
		}
		
		//Check and see if our game definition for expansions has changed
		if(expansions != Game.instance.Expansions)
		{
			UpdateExpansions();
		}

		//Refresh UI
		for(int i = 0; i < Game.MAX_PLAYERS; i++)
		{
			if (!Game.IsSlotClosed(i))
			{
				playerPanels[i].open = true;
				playerPanels[i].player = Game.instance.players[i];
			}
			else
			{
				playerPanels[i].open = false;
				playerPanels[i].player = null;
			}
		}
		if(!PhotonNetwork.isMasterClient)
		{
			startButton.interactable = true;
			
			if(!Player.localPlayer.ready)
			{
				startButtonText.text = "READY";
			}
			else
			{
				startButtonText.text = "CANCEL";
			}
		}
		else
		{
			startButtonText.text = "START GAME";
			if(Game.PlayersReady)
			{
				startButton.interactable = true;
			}
			else
			{
				startButton.interactable = false;
			}
		}
	}
	protected override void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(!wasCancelled)
			{
				OnBackButton();
			}
			else
			{
				wasCancelled = false;
			}
		}
		endedChatInput = false;
	}

	protected override void OnBackButton()
	{
		base.OnBackButton();
		nextMenu = "NewGame";
		PhotonNetwork.LeaveRoom();
	}

	public void ToggleSlot(LobbyPlayerPanel p)
	{
		Game.ToggleSlot(playerPanels.IndexOf(p));
	}

	private void UpdateExpansions()
	{
		expansions = Game.instance.Expansions;
		// Destroys the old icons before building new ones, so icons never accumulate across
		// updates.
		while(expImgs.Count > 0)
		{
			GameObject.Destroy(expImgs[0].gameObject);
			expImgs.RemoveAt(0);
		}
		foreach(Expansion e in expansions)
		{
			// The core game gets no icon; only additional expansions are shown.
			if(e.id == ExpansionID.CORE_GAME)
			{
				continue;
			}
			UnityEngine.UI.Image b = (UnityEngine.UI.Image)(GameObject.Instantiate(expIconPrefab));
			b.sprite = e.coverArt;
			b.transform.SetParent(expansionsContainer);
			b.transform.localPosition = Vector3.zero;
			b.transform.localScale = Vector3.one;
			expImgs.Add(b);
		}
	}
}
