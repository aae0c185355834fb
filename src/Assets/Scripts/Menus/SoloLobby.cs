/*
 * Lobby for a single-player game, where the player opens slots and each open slot shows one of the
 * game's chosen divisions. FixedUpdate assigns the divisions in order to open slots only. Start
 * Game requests a random division for each open slot that is still empty, then starts the game.
 * Leaving goes through PhotonNetwork.LeaveRoom, and the OnLeftRoom callback plays the exit toward
 * NewGame.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine.UI;

public class SoloLobby : Menu 
{
    public RectTransform expansionsContainer;
    public Text startButtonText;
    public Button startButton;
    public Image expIconPrefab;
    public List<LobbyPlayerPanel> playerPanels = new List<LobbyPlayerPanel>();

    private List<Expansion> expansions;

    private List<Image> expImgs = new List<Image>();

    private bool exitting = false;

    protected override void Awake()
    {
        base.Awake();
        foreach (LobbyPlayerPanel p in playerPanels){
            p.Toggled += ToggleSlot;
        }
    }

    private void OnEnable()
    {
        foreach (LobbyPlayerPanel p in playerPanels)
        {
            p.open = false;
            // Every slot belongs to the local player, and only the first starts open.
            p.player = Player.localPlayer;
        }
        playerPanels[0].open = true;

        expansions = Game.instance.Expansions;
        UpdateExpansions();

        exitting = false;

        // Cleared so a target left from an earlier visit is not used when the exit plays.
        nextMenu = string.Empty;
    }

    public override void OnButtonClick(string buttonName)
    {
        if (buttonName == "QuitGame")
        {
            nextMenu = "NewGame";
            PhotonNetwork.LeaveRoom();
        }

        if (buttonName == "StartGame" && PhotonNetwork.isMasterClient)
        {
            Debug.Log("Initializing...");
            StatusPanel.ShowMessage("Initializing...", StatusMessageType.NORMAL, 0.0f);
            nextMenu = string.Empty;
            startButton.interactable = false;
            foreach (SoloPlayerPanel p in playerPanels)
            {
                if (p.open && !p.Division)
                {
                    // Sends one RPC for each open slot without a division, addressed to the local
                    // player's Photon player.
                    Game.instance.photonView.RPC("RPC_RandomizeDivision",
                        Player.localPlayer.photonPlayer, null);
                }
            }
            Game.StartGame();
        }
    }

    private void FixedUpdate()
    {
        if (exitting) {
            return;
        }

        if (!Player.localPlayer) {
            return;
        }

        int index = 0;

        for (int i = 0; i < playerPanels.Count; i++) 
        {
            SoloPlayerPanel p = playerPanels[i] as SoloPlayerPanel;

            if (!p.open) {
                continue;
            }

            // Divisions fill open slots in order: with slots 0 and 2 open and one division chosen,
            // slot 0 shows it and slot 2 shows none. Closed slots keep what they had.
            p.Division = (Game.instance.divisions.Count > index ? Game.instance.divisions[index] : null);
            index++;
        }
    }

    private void OnLeftRoom()
    {
        Debug.Log("OnLeftRoom");
        nextMenu = "NewGame";
        // Set so FixedUpdate stops changing the panels while the exit plays.
        exitting = true;

        AnimateExit();
    }

    protected override void OnBackButton() 
    {
        Debug.Log("SoloLobby.OnBackButton");
        nextMenu = "NewGame";
        PhotonNetwork.LeaveRoom();
    }

    public void ToggleSlot(LobbyPlayerPanel p) 
    {
        p.open = !p.open;
    }

    void UpdateExpansions()
    {
        expansions = Game.instance.Expansions;

        // Old icons are destroyed first, so enabling the lobby again does not duplicate them.
        while (expImgs.Count > 0)
        {
            Destroy(expImgs[0].gameObject);
            expImgs.RemoveAt(0);
        }

        foreach (Expansion xp in expansions)
        {
            // The core game gets no icon; only added expansions are shown.
            if (xp.id == ExpansionID.CORE_GAME) {
                continue;
            }
            
            Image im = Instantiate<Image>(expIconPrefab);
            im.sprite = xp.coverArt;
            im.transform.SetParent(expansionsContainer);
            im.transform.localPosition = Vector3.zero;
            im.transform.localScale = Vector3.one;
            expImgs.Add(im);
        }
    }
}
