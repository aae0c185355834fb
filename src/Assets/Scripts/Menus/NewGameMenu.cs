/*
 * Menu for choosing how a game starts. On enable it clears offline mode and enables the
 * network-dependent buttons only while the network manager reports ready. Its ShowMenu override
 * turns the target name from a click into an action: solo play and continuing a save use
 * MenuController's offline rooms, quick join tries a random Photon room and falls back to creating
 * one, and create game asks for a room name. After a NORMAL-mode room is created, the player goes
 * through difficulty and expansion dialogs. Offline games then go to the solo lobby, online joins
 * go to the game lobby, and closing either dialog leaves the room and returns here.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;
using UnityEngine.UI;

public class NewGameMenu : Menu 
{
    public List<XenoButton> networkedButtons = new List<XenoButton>();

    private void OnEnable()
    {
        if (NetworkManager.OfflineMode)
        {
            // Clears offline mode that MenuController's room creators may have switched on, before
            // the connection check below.
            NetworkManager.OfflineMode = false;
        }
        if (!NetworkManager.ready)
        {
            StatusPanel.ShowMessage("Not connected to the Xenoshyft servers!", StatusMessageType.WARNING, 0f);
            NetworkManager.Connect();
        }
        RefreshNetworkButtons();
    }

    private void FixedUpdate()
    {
        // Polled every physics step so the buttons follow the connection state as it changes.
        RefreshNetworkButtons();
    }

    private void  RefreshNetworkButtons()
    {
        if (!NetworkManager.ready)
        {
            foreach (XenoButton b in networkedButtons)
            {
                b.GetComponent<Button>().interactable = false;
            }
        } else {
            foreach (XenoButton b in networkedButtons)
            {
                b.GetComponent<Button>().interactable = true;
            }
        }
    }

    protected override void ShowMenu(string nextMenu)
    {
        Debug.Log("****************ShowMenu******************: " + nextMenu);
        // Targets other than MainMenu and SoloPlay need a player name; without one, a name dialog
        // opens, and its click re-enters ShowMenu with the same target.
        if (nextMenu != "MainMenu" && nextMenu != "SoloPlay" && Player.LocalPlayerName == string.Empty)
        {
            NameSelectionDialog askName = Resources.Load<NameSelectionDialog>("UI/NameSelectionDialog");
            askName = Instantiate<NameSelectionDialog>(askName);
            askName.Click += delegate(DialogBox dialogBox, Button buttonClicked)
            {
                ShowMenu(nextMenu);
                askName.Dismiss();
            };
        } else {
            if (nextMenu == "SoloPlay")
            {
                Game.soloPlay = true;
            } else {
                Game.soloPlay = false;
            }

            //solo game
            if (nextMenu == "SoloPlay")
            {
                this.nextMenu = string.Empty;

                //show dialog asking if we wish to continue the saved game or if we want to start a new one
                if (XenoShyftApp.instance.state == null)
                {
                    MenuController.CreateSoloPlayRoom();
                } else {
                    DialogBox d = Resources.Load<DialogBox>("UI/ConfirmDialog");
                    d = Instantiate<DialogBox>(d);
                    d.title.text = "WARNING";
                    d.title.color = Color.yellow;
                    d.text.text = "There's a saved solo game. Do you wish to continue it or start a new one?\nThe saved game will be overwritten by a new game.";
                    //just to be sure the text is correct.
                    d.buttons[0].GetComponentInChildren<Text>().text = "CONTINUE";
                    d.buttons[1].GetComponentInChildren<Text>().text = "START NEW";
                    d.Click += ContinueGameDialogClick;
                }
            } else if (nextMenu == "MainMenu" || nextMenu == "JoinGame" || nextMenu == string.Empty || nextMenu == null) {
                // These targets need no setup here, so they are passed to MenuController and this
                // menu is switched off.
                base.ShowMenu(nextMenu);
                gameObject.SetActive(false);
            } else if (nextMenu == "QuickJoin") {
                Debug.Log("Joining Random Room");
                StatusPanel.ShowMessage("Looking for a game...", StatusMessageType.NORMAL, 0.5f);
                // Failure comes back through OnPhotonRandomJoinFailed, which creates a room
                // instead.
                PhotonNetwork.JoinRandomRoom();
            } else if (nextMenu == "CreateGame") {
                StatusPanel.ShowMessage("Creating game...", StatusMessageType.NORMAL, 0.5f);
                GameNameDialog d = Resources.Load<GameNameDialog>("UI/GameNameDialog");
                d = Instantiate<GameNameDialog>(d);
                // Suggests a possessive of the player name: Players gives Players' Game and Host
                // gives Host's Game.
                d.nameInput.text = Player.LocalPlayerName + (Player.LocalPlayerName[Player.LocalPlayerName.Length - 1] == 's' ? "' Game" : "'s Game");
                d.Click += delegate(DialogBox dialogBox, Button buttonClicked)
                {
                    GameNameDialog gn = dialogBox as GameNameDialog;
                    CreateGame(gn.nameInput.text);
                    dialogBox.Dismiss();
                };
            } else {
                // Any other target falls back to the main menu.
                MenuController.ShowMenu("MainMenu");
                gameObject.SetActive(false);
            }
        }
    }

    void ContinueGameDialogClick(DialogBox dialogBox, Button buttonClicked)
    {
        dialogBox.Dismiss();

        //continue saved game.
        if (dialogBox.buttons.IndexOf(buttonClicked) == 0)
        {
            //load game
            Game.LoadGame(XenoShyftApp.instance.state);
            //create room for offline mode
            MenuController.CreateLoadGameRoom();
        }
        //start new game
        else
        {
            //create room for offline mode
            MenuController.CreateSoloPlayRoom();
        }
    }

    void OnPhotonRandomJoinFailed(object[] codeAndMsg) 
    {
        Debug.Log("Can't join random room! Message: " + codeAndMsg[1]);
        StatusPanel.ShowMessage("No room found! Creating Game...", StatusMessageType.WARNING, 0.5f);
        CreateGame();
    }

    void DivisionSelection()
    {
        MenuController.ShowMenu("SoloLobby");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// With no name given, as from the join-failure fallbacks, the same possessive form is built
    /// from the player name. Either way, a suffix from realtimeSinceStartup is appended so names
    /// differ between calls. The lobby properties expose expansions and difficulty to room
    /// listings.
    /// </summary>
    void CreateGame(string roomName = null)
    {
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.isVisible = true;
        options.maxPlayers = Game.MAX_PLAYERS;
        options.customRoomPropertiesForLobby = new string[] { "expansions", "difficulty" };
        if (roomName == null) {
            roomName = Player.LocalPlayerName;
            roomName += Player.LocalPlayerName[Player.LocalPlayerName.Length - 1] == 's' ? "' Game" : "'s Game";
            roomName += "---" + Time.realtimeSinceStartup.ToString().Md5Sum();
        } else {
            roomName = roomName + "---" + Time.realtimeSinceStartup.ToString().Md5Sum();
        }
        PhotonNetwork.CreateRoom(roomName, options, null);
    }

    void OnCreatedRoom()
    {
        // Tutorial and loaded games are continued by MenuController's callback, so only NORMAL
        // mode is handled here.
        if (Game.gameStartMode != GameStartMode.NORMAL) {
            return;
        }

        Debug.Log("OnCreatedRoom");
        Game.Initialize();
        // Starts the chain of difficulty, then expansions, then division selection for offline
        // games.
        ChooseDifficulty();
    }

    void ChooseDifficulty()
    {
        DialogBox d = Resources.Load<DialogBox>("UI/GameDifficultyDialog");
        d = Instantiate<DialogBox>(d);
        d.Click += delegate(DialogBox dialogBox, Button buttonClicked)
        {
            // Button order maps to difficulty, with 0 easy, 1 normal and 2 hard; any other index
            // leaves the difficulty unchanged.
            switch (dialogBox.buttons.IndexOf(buttonClicked))
            {
                case 0: Game.instance.Difficulty = GameDifficulty.EASY; break;
                case 1: Game.instance.Difficulty = GameDifficulty.NORMAL; break;
                case 2: Game.instance.Difficulty = GameDifficulty.HARD; break;
            }
            dialogBox.Dismiss();
            SelectExpansions();
        };
        // Closing abandons setup: this menu is shown again, the room is left and offline mode is
        // cleared.
        d.onClosed += delegate()
        {
            d.Dismiss();
            MenuController.ShowMenu("NewGame");
            PhotonNetwork.LeaveRoom();
            NetworkManager.OfflineMode = false;
        };
    }

    void SelectExpansions()
    {
        // With at most one expansion available there is nothing to pick, so offline games go
        // straight to division selection.
        if (ExpansionManager.AvailableExpansions().Count > 1)
        {
            ExpansionSelectionDialog xpBox = Resources.Load<ExpansionSelectionDialog>("UI/ExpansionSelectionDialog");
            xpBox = Instantiate<ExpansionSelectionDialog>(xpBox);
            xpBox.Click += delegate(DialogBox dialogBox, Button buttonClicked)
            {
                ExpansionSelectionDialog esd = dialogBox as ExpansionSelectionDialog;

                Game.instance.Expansions = esd.SelectedExpansions;
                dialogBox.Dismiss();
                // Only offline games move on here; online rooms reach the game lobby through
                // OnJoinedRoom.
                if (NetworkManager.OfflineMode)
                {
                    DivisionSelection();
                }
            };
            xpBox.onClosed += delegate()
            {
                xpBox.Dismiss();
                MenuController.ShowMenu("NewGame");
                PhotonNetwork.LeaveRoom();
                NetworkManager.OfflineMode = false;
            };
        } else if (NetworkManager.OfflineMode) {
            DivisionSelection();
        }
    }

    void OnJoinedRoom()
    {
        if (Game.gameStartMode != GameStartMode.NORMAL) {
            return;
        }

        Debug.Log("OnJoinedRoom");
        // Offline rooms stay here; they reach the solo lobby through the dialogs that follow
        // creation.
        if (!NetworkManager.OfflineMode) {
            MenuController.ShowMenu("GameLobby");
            gameObject.SetActive(false);
        }
    }

    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        Debug.Log("OnMasterCLientSwitched: " + newMasterClient);
    }

    void OnPhotonJoinRoomFailed(object[] codeAndMsg) 
    {
        Debug.Log("Can't join Room. Message: " + codeAndMsg[1]);
        //Let's just... create a room.
        CreateGame();
    }

    void OnPhotonCreateRoomFailed(object[] codeAndMsg) 
    {
        Debug.Log("Can't create Room. Message: " + codeAndMsg[0]);
        StatusPanel.ShowMessage("Cannot create a game, please try again shortly.", StatusMessageType.ERROR, -1f);

        // Plays this menu's entrance again so the player can retry.
        StartCoroutine(AnimateEntrance());
    }
}
