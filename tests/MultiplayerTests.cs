/*
 * Tests of online play: creating, quick-joining, listing and joining games; the lobby's slots,
 * chat and readiness; starting a game and playing it into round two; and how the app behaves when
 * the connection drops. The helpers build on one another in order: StartAppAs sets the callsign
 * before the app starts, CreateGame goes from the main menu to an owned lobby, and
 * StartWithVasquez brings in a remote player and starts the game. PhotonNetwork.StandIn adds
 * listed rooms and remote players and acts for them. The tests call Run after each of its actions
 * so the app's callbacks arrive before the asserts read slots, rooms or game state. The slot
 * helpers read and tap the children of "SlotN" objects, because every slot has children with the
 * same names.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Online play through the in-process lobby: no other client exists, so PhotonNetwork.StandIn lists the games of
// remote hosts, brings remote players in and out and sends what they do, as the example's `remote` actions do.
public class MultiplayerTests : EngineTest
{
    // [] Helpers

    // The app started by a commander who already has a callsign.
    void StartAppAs(string callsign)
    {
        // With a callsign already set, CREATE GAME and JOIN GAME skip the name prompt; the test
        // that starts without one has to type a name first.
        Player.LocalPlayerName = callsign;
        StartApp();
    }

    // From the main menu: a game created and named, of that difficulty, with the base game only; runs to its lobby.
    void CreateGame(string name, GameDifficulty difficulty = GameDifficulty.NORMAL)
    {
        // CREATE GAME opens the game-name dialog and the first OK accepts its default name. The
        // difficulty button's label is the enum's name, and the second OK confirms the difficulty
        // dialog. No expansion is tapped, so only the base game is chosen.
        Tap("PLAY");
        Tap("CREATE GAME");
        TypeInto("NameInput", name);
        Tap("OK");
        Tap(difficulty.ToString());
        Tap("OK");
        Assert.Equal("GameLobby", ActiveMenu);
    }

    // Vasquez joins the owner's lobby and readies, and the owner starts: the game reaches its first ACQUIRE.
    PhotonPlayer StartWithVasquez()
    {
        // Run lets the join reach the lobby so that Vasquez has a slot before readying.
        PhotonPlayer vasquez = PhotonNetwork.StandIn.AddRemotePlayer("Vasquez");
        Run(1f);
        PhotonNetwork.StandIn.SetReady(vasquez, true);
        // StartGame becomes interactable only once every player in the lobby is ready, as the
        // start test below checks.
        Run(0.5f);
        Tap("StartGame");
        // Fails with the message if ACQUIRE is not reached within 60 seconds of game time.
        Assert.True(EngineHost.RunUntil(() => Game.currentPhase == GamePhase.ACQUIRE, 60f), "the game did not reach its first acquire phase");
        return vasquez;
    }

    // A game hosted by a remote commander as the lobby lists it (its host gives a client who joins the first free slot).
    static Room HostedRoom(string name, GameDifficulty difficulty, string expansions, int maxPlayers = 4)
    {
        // The room is listed under the given name plus a "---" suffix, the same form the app gives
        // the rooms it creates. Difficulty is stored as the enum's int, and expansions as a
        // comma-joined list of ids.
        return PhotonNetwork.StandIn.AddListedRoom(name + "---5f2b", maxPlayers,
            new Hashtable { { "difficulty", (int)difficulty }, { "expansions", expansions } });
    }

    static GameObject Slot(int slot, string child)
    {
        // Looks up the named child directly under "SlotN", since every slot has children with the
        // same names.
        return Find("Slot" + slot).transform.Find(child).gameObject;
    }

    static string SlotText(int slot, string child)
    {
        GameObject go = Slot(slot, child);
        // Returns null when the child is hidden, so the tests can use Assert.Null to check that a
        // button or label is not shown.
        return go.activeInHierarchy ? go.GetComponentInChildren<Text>().text : null;
    }

    static void TapSlot(int slot, string child)
    {
        // Presses and releases on separate frames, then lets 1.5 seconds pass so the slot's result
        // shows before the asserts.
        Input.SetPointer(Slot(slot, child));
        Input.PointerDown();
        EngineHost.Frame();
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        Run(1.5f);
    }

    static bool Interactable(string name) { return Find(name).GetComponent<Button>().interactable; }

    static string ChatText { get { return Find("ChatBox").GetComponent<Text>().text; } }

    /// <summary>
    /// Sorting by instance id puts the panels in a fixed order; the tests expect that order to
    /// match the order in which the rooms were listed.
    /// </summary>
    static string[] RoomNames { get { return Object.FindObjectsOfType<GamePanel>().OrderBy(p => p.GetInstanceID()).Select(p => p.nameLabel.text).ToArray(); } }

    // [] The jobs

    [Fact]
    public void TheNewGameScreenConnectsAndEnablesTheNetworkedButtonsOnceReady()
    {
        StartApp();
        Tap("PLAY");
        Tap("SOLO PLAY");
        // Solo play runs in offline mode, so leaving it forces the app to connect again.
        Tap("EASY");
        Tap("OK");
        Assert.Equal("SoloLobby", ActiveMenu);
        Assert.True(PhotonNetwork.offlineMode);

        // The short wait returns to the NewGame screen before the reconnection has finished.
        Tap("BACK", 0.05f);
        Assert.Equal("NewGame", ActiveMenu);
        Assert.False(NetworkManager.ready);
        Assert.Equal("Establishing connection...", Object.FindObjectOfType<StatusPanel>().text.text);
        // While the app is connecting, only SoloPlay stays enabled.
        Assert.All(new[] { "CreateGame", "QuickJoin", "JoinGame" }, b => Assert.False(Interactable(b)));
        Assert.True(Interactable("SoloPlay"));

        // One second later the connection is up and the three networked buttons are enabled.
        Run(1f);
        Assert.True(NetworkManager.ready);
        Assert.Equal("Connection established!", Object.FindObjectOfType<StatusPanel>().text.text);
        Assert.All(new[] { "CreateGame", "QuickJoin", "JoinGame" }, b => Assert.True(Interactable(b)));
        NoErrors();
    }

    [Fact]
    public void CreateGameNamesTheGameAndOpensItsLobbyAsOwner()
    {
        StartApp();
        Tap("PLAY");
        Tap("CREATE GAME");
        TypeInto("NameInput", "Ranger");
        Tap("OK");
        var dialog = Dialog<GameNameDialog>();
        // With no name typed, the default game name is the callsign followed by "'s Game".
        Assert.Equal("Ranger's Game", dialog.nameInput.text);
        TypeInto("NameInput", "Bug Hunt!");
        // As with the callsign, the first OK strips the "!" and keeps the dialog open; the second
        // OK accepts the name.
        Tap("OK");
        Assert.Equal("Bug Hunt", dialog.nameInput.text);
        Tap("OK");
        Assert.False(dialog);
        Tap("HARD");
        Tap("PSYCHOGENICS");
        Tap("OK");

        Assert.Equal("GameLobby", ActiveMenu);
        Room room = PhotonNetwork.room;
        Assert.StartsWith("Bug Hunt---", room.name);
        // A new game allows four players.
        Assert.Equal(4, room.maxPlayers);
        Assert.True(room.open && room.visible && PhotonNetwork.isMasterClient);
        Assert.Equal((int)GameDifficulty.HARD, room.customProperties["difficulty"]);
        // The expansions property lists the chosen ids as ints, PSYCHOGENICS before CORE_GAME.
        Assert.Equal((int)ExpansionID.PSYCHOGENICS + "," + (int)ExpansionID.CORE_GAME, room.customProperties["expansions"]);
        Assert.Equal("Ranger (Owner)", SlotText(1, "Name"));
        Assert.Equal("RANDOM", SlotText(1, "Division"));
        Assert.All(new[] { 2, 3, 4 }, i => Assert.Equal("WAITING FOR PLAYER...", SlotText(i, "Name")));
        Assert.Equal("START GAME", Find("StartGame").GetComponentInChildren<Text>().text);
        Assert.Equal(1, Find("Expansions").transform.childCount);
        NoErrors();
    }

    [Fact]
    public void AGameNameMustBeProperAndNotBlank()
    {
        StartAppAs("Hicks");
        Tap("PLAY");
        Tap("CREATE GAME");
        var dialog = Dialog<GameNameDialog>();
        // A callsign that ends in "s" gets only an apostrophe in the default name.
        Assert.Equal("Hicks' Game", dialog.nameInput.text);
        TypeInto("NameInput", "");
        Tap("OK");
        Assert.Equal("YOUR GAME'S NAME CANNOT BE BLANK", dialog.text.text);
        TypeInto("NameInput", "Shithole");
        Tap("OK");
        Assert.Equal("THAT WORD IS IMPROPER, TRY AGAIN.", dialog.text.text);
        // A refused name creates no room.
        Assert.Null(PhotonNetwork.room);
        TypeInto("NameInput", "Sulaco");
        Tap("OK");
        Assert.False(dialog);
        Assert.StartsWith("Sulaco---", PhotonNetwork.room.name);
        NoErrors();
    }

    [Fact]
    public void ClosingTheDifficultyDialogLeavesTheNewGameForTheNewGameScreen()
    {
        StartAppAs("Ranger");
        Tap("PLAY");
        Tap("CREATE GAME");
        Tap("OK");
        // Closing the difficulty dialog with X cancels the new game, leaves no room behind and
        // keeps the connection ready.
        Tap("X");
        Assert.Equal("NewGame", ActiveMenu);
        Assert.Null(PhotonNetwork.room);
        Assert.True(NetworkManager.ready);
        Assert.Empty(PhotonNetwork.GetRoomList());
        NoErrors();
    }

    [Fact]
    public void QuickJoinJoinsAnOpenGame()
    {
        StartAppAs("Ranger");
        // HostedRoom returns the listed Room, so it can be closed after it has been listed; quick
        // join has to pass over it.
        HostedRoom("Closed", GameDifficulty.EASY, "0").open = false;
        Room open = HostedRoom("Hudson's Game", GameDifficulty.NORMAL, "0");
        Tap("PLAY");
        Tap("QUICK JOIN");
        Assert.Equal("GameLobby", ActiveMenu);
        // Asserts that quick join entered the very Room instance that was listed as open.
        Assert.Same(open, PhotonNetwork.room);
        Assert.False(PhotonNetwork.isMasterClient);

        // The remote host fills slot 1 and is shown as "Host (Owner)"; the joining player takes
        // slot 2.
        Assert.Equal("Host (Owner)", SlotText(1, "Name"));
        Assert.Equal("Ranger", SlotText(2, "Name"));
        // A player who is not the owner gets READY on this button instead of START GAME.
        Assert.Equal("READY", Find("StartGame").GetComponentInChildren<Text>().text);
        // The slot button is hidden for a player who is not the owner.
        Assert.Null(SlotText(3, "SlotButton"));
        NoErrors();
    }

    [Fact]
    public void QuickJoinCreatesAGameWhenNoneIsOpen()
    {
        StartAppAs("Ranger");
        // With one seat and its host already in it, this room is full, so quick join finds nothing
        // to join.
        HostedRoom("Full", GameDifficulty.EASY, "0", maxPlayers: 1);
        Tap("PLAY");
        Tap("QUICK JOIN");
        // Quick join then falls back to creating a game, which goes through the difficulty dialog.
        Assert.Contains("Status: No room found! Creating Game...", log);
        Tap("EASY");
        Tap("OK");
        Assert.Equal("GameLobby", ActiveMenu);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.StartsWith("Ranger's Game---", PhotonNetwork.room.name);
        Assert.Equal("Ranger (Owner)", SlotText(1, "Name"));
        NoErrors();
    }

    [Fact]
    public void JoinGameListsTheOpenGamesFiltersThemAndJoinsTheOneSelected()
    {
        StartAppAs("Ranger");
        HostedRoom("Bug Hunt", GameDifficulty.HARD, "0," + (int)ExpansionID.PSYCHOGENICS);
        Room lv426 = HostedRoom("LV-426", GameDifficulty.EASY, "0");
        // An invisible room is left out of the list.
        HostedRoom("Hidden", GameDifficulty.EASY, "0").visible = false;
        Tap("PLAY");
        Tap("JOIN GAME");
        Assert.Equal("JoinGame", ActiveMenu);
        // Room names are listed in upper case and without their suffix.
        Assert.Equal(new[] { "BUG HUNT", "LV-426" }, RoomNames);
        GamePanel bugHunt = Object.FindObjectsOfType<GamePanel>().Single(p => p.nameLabel.text == "BUG HUNT");
        // The host counts as one of the four players.
        Assert.Equal("1/4 PLAYERS", bugHunt.playersLabel.text);
        Assert.Equal("HARD", bugHunt.difficultyLabel.text);
        Assert.Single(bugHunt.expansionsHolder.GetComponentsInChildren<Image>());
        Assert.Contains("Status: Total available Games found: 2", log);
        // JoinGame stays disabled until a game in the list is selected.
        Assert.False(Interactable("JoinGame"));
        HostedRoom("Hadley's Hope", GameDifficulty.NORMAL, "0");
        // REFRESH picks up a room that was listed after the screen opened.
        Tap("REFRESH");
        Assert.Equal(new[] { "BUG HUNT", "LV-426", "HADLEY'S HOPE" }, RoomNames);

        // Filtering ignores case: "lv" matches only LV-426.
        TypeInto("Filter", "lv");
        Assert.Equal(new[] { "LV-426" }, RoomNames);
        Tap("LV-426");
        Assert.True(Interactable("JoinGame"));
        Tap("JoinGame");
        Assert.Equal("GameLobby", ActiveMenu);
        Assert.Same(lv426, PhotonNetwork.room);
        Assert.Equal("Ranger", SlotText(2, "Name"));
        Assert.Equal((int)GameDifficulty.EASY, lv426.customProperties["difficulty"]);
        NoErrors();
    }

    [Fact]
    public void AGuestChoosesADivisionOfTheListedGamesExpansionsAndItsHostGivesIt()
    {
        StartAppAs("Ranger");
        HostedRoom("LV-426", GameDifficulty.NORMAL, "0," + (int)ExpansionID.PSYCHOGENICS);
        Tap("PLAY");
        Tap("QUICK JOIN");
        // Because the joined room lists PSYCHOGENICS, the game allows that expansion's divisions.
        Assert.True(Game.instance.IsExpansionAllowed(ExpansionManager.GetByID(ExpansionID.PSYCHOGENICS)));
        TapSlot(2, "Division");
        Tap("PSYCHOGENICS LAB");
        Tap("SELECT");
        Assert.Equal("PSYCHOGENICS LAB", SlotText(2, "Division"));
        // The single division created is controlled by the local player, even though the host is
        // the one who gives it.
        Assert.Same(Player.localPlayer, Game.instance.divisions.Single().controller);
        NoErrors();
    }

    [Fact]
    public void AGameThatClosedMeanwhileCannotBeJoinedAndTheListIsRefreshed()
    {
        StartAppAs("Ranger");
        Room room = HostedRoom("Bug Hunt", GameDifficulty.HARD, "0");
        Tap("PLAY");
        Tap("JOIN GAME");
        Tap("BUG HUNT");
        // The room closes after it was selected but before JoinGame is tapped.
        room.open = false;
        Tap("JoinGame");
        Assert.Equal("JoinGame", ActiveMenu);
        Assert.Null(PhotonNetwork.room);
        Assert.Contains("Status: Cannot join Game.", log);
        // The failed join leaves the JoinGame screen, refreshes the list (the room is still
        // visible) and clears the selection, so JoinGame is disabled again.
        Assert.Equal(new[] { "BUG HUNT" }, RoomNames);
        Assert.False(Interactable("JoinGame"));
        NoErrors();
    }

    [Fact]
    public void TheOwnerClosesAndOpensSlotsSettingTheRoomsSizeAndVisibility()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        Room room = PhotonNetwork.room;
        // Each closed slot lowers maxPlayers by one: closing slot 2 takes it from 4 to 3, and
        // closing slots 3 and 4 as well leaves only the owner's seat.
        TapSlot(2, "SlotButton");
        Assert.Equal("SLOT CLOSED", SlotText(2, "Name"));
        Assert.Equal("OPEN SLOT", SlotText(2, "SlotButton"));
        Assert.Equal(3, room.maxPlayers);
        TapSlot(3, "SlotButton");
        TapSlot(4, "SlotButton");
        Assert.Equal(1, room.maxPlayers);
        Assert.False(room.visible);
        // A room with no free seat is hidden, and AddRemotePlayer returns null for it.
        Assert.Null(PhotonNetwork.StandIn.AddRemotePlayer("Vasquez"));

        TapSlot(3, "SlotButton");
        Assert.Equal("WAITING FOR PLAYER...", SlotText(3, "Name"));
        // Reopening one slot raises maxPlayers to 2 and shows the room again; once Vasquez fills
        // that seat the room is full and hidden again.
        Assert.Equal(2, room.maxPlayers);
        Assert.True(room.visible);
        PhotonNetwork.StandIn.AddRemotePlayer("Vasquez");
        Run(1f);
        Assert.Equal("Vasquez", SlotText(3, "Name"));
        Assert.False(room.visible);
        NoErrors();
    }

    [Fact]
    public void ARemotePlayerGetsASlotItsMuteAndKickActAndItsLeavingFreesTheSlot()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        PhotonPlayer vasquez = PhotonNetwork.StandIn.AddRemotePlayer("Vasquez");
        Run(1f);
        Assert.Equal("Vasquez", SlotText(2, "Name"));
        Assert.Equal("MUTE", SlotText(2, "Mute"));
        Assert.Equal("KICK", SlotText(2, "Kick"));
        // The owner's own slot has no kick button.
        Assert.Null(SlotText(1, "Kick"));
        // Index 1 of Game.instance.players is the player in slot 2.
        Assert.Same(Game.instance.players[1], Player.PlayerFor(vasquez));

        TypeInto("ChatInput", "Hello");
        PhotonNetwork.StandIn.Say(vasquez, "Let's rock");
        Run(0.5f);
        TapSlot(2, "Mute");
        Assert.Equal("UNMUTE", SlotText(2, "Mute"));
        PhotonNetwork.StandIn.Say(vasquez, "Muted me?");
        Run(0.5f);
        // The local player's name is coloured #00FFFFFF and Vasquez's #00FF00FF. The chat must end
        // with "Let's rock", so the line Vasquez sent after being muted is not shown.
        Assert.EndsWith("Ranger:</color> Hello\n<color=#00FF00FF>Vasquez:</color> Let's rock", ChatText);

        // Kicking frees the slot, hides its kick button, takes the room back to one player and
        // removes Vasquez's Player.
        TapSlot(2, "Kick");
        Assert.Equal("WAITING FOR PLAYER...", SlotText(2, "Name"));
        Assert.Null(SlotText(2, "Kick"));
        Assert.Equal(1, PhotonNetwork.room.playerCount);
        Assert.Null(Player.PlayerFor(vasquez));

        PhotonPlayer hicks = PhotonNetwork.StandIn.AddRemotePlayer("Hicks");
        Run(1f);
        Assert.Equal("Hicks", SlotText(2, "Name"));
        // A remote player who leaves also frees its slot and empties its entry in players.
        PhotonNetwork.StandIn.RemoveRemotePlayer(hicks);
        Run(0.5f);
        Assert.Equal("WAITING FOR PLAYER...", SlotText(2, "Name"));
        Assert.Null(Game.instance.players[1]);
        NoErrors();
    }

    [Fact]
    public void AChosenDivisionShowsInItsSlotForTheOwnerAndForARemotePlayer()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        TapSlot(1, "Division");
        Tap("MED BAY");
        Tap("SELECT");
        Assert.Equal("MED BAY", SlotText(1, "Division"));
        TapSlot(1, "Division");
        Tap("WEAPONS RESEARCH");
        Tap("SELECT");
        Assert.Equal("WEAPONS RESEARCH", SlotText(1, "Division"));
        // Choosing again replaces the owner's division instead of adding a second one.
        Assert.Equal(CardID.WEAPONS_RESEARCH, Game.instance.divisions.Single().id);

        // a remote player takes the first open slot, past a closed one, and chooses its division there
        TapSlot(2, "SlotButton");
        // Slot 2 has just been closed, so Vasquez lands in slot 3.
        PhotonPlayer vasquez = PhotonNetwork.StandIn.AddRemotePlayer("Vasquez");
        Run(1f);
        Assert.Equal("Vasquez", SlotText(3, "Name"));
        // A remote player's division choice is sent as the card id's int.
        PhotonNetwork.StandIn.SelectDivision(vasquez, (int)CardID.MED_BAY);
        Run(0.5f);
        Assert.Equal("MED BAY", SlotText(3, "Division"));

        TapSlot(1, "Division");
        // Choosing RANDOM removes the owner's division, so only Vasquez's MED BAY remains in
        // divisions.
        Tap("RANDOM");
        Tap("SELECT");
        Assert.Equal("RANDOM", SlotText(1, "Division"));
        Assert.Equal(CardID.MED_BAY, Game.instance.divisions.Single().id);

        // leaving, it takes its division along
        PhotonNetwork.StandIn.RemoveRemotePlayer(vasquez);
        Run(0.5f);
        Assert.Equal("WAITING FOR PLAYER...", SlotText(3, "Name"));
        Assert.Empty(Game.instance.divisions);
        NoErrors();
    }

    [Fact]
    public void ChatIsCensored()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        TypeInto("ChatInput", "Game over, shit!");
        // The improper word is replaced by one asterisk per letter, and the input is cleared after
        // sending.
        Assert.Equal("<color=#00FFFFFF>Ranger:</color> Game over, ****!", ChatText);
        Assert.Equal("", Find("ChatInput").GetComponent<InputField>().text);
        NoErrors();
    }

    [Fact]
    public void AJoinedPlayerReadiesAndCancels()
    {
        StartAppAs("Ranger");
        HostedRoom("Bug Hunt", GameDifficulty.NORMAL, "0");
        Tap("PLAY");
        Tap("QUICK JOIN");
        Assert.Equal("READY", Find("StartGame").GetComponentInChildren<Text>().text);
        // The slot's READY label is hidden until the player readies.
        Assert.Null(SlotText(2, "Ready"));

        Tap("StartGame");
        Assert.True(Player.Ready);
        Assert.Equal("CANCEL", Find("StartGame").GetComponentInChildren<Text>().text);
        Assert.Equal("READY", SlotText(2, "Ready"));
        TapSlot(2, "Division");
        // While ready, the player cannot open the division dialog.
        Assert.Null(Dialog<DivisionSelectionDialogBox>());

        Tap("StartGame");
        Assert.False(Player.Ready);
        Assert.Equal("READY", Find("StartGame").GetComponentInChildren<Text>().text);
        Assert.Null(SlotText(2, "Ready"));
        NoErrors();
    }

    [Fact]
    public void TheOwnerStartsWhenAllAreReadyAndPlaysWithARemoteDivisionIntoRoundTwo()
    {
        StartAppAs("Ranger");
        // Combat is set to skip on its own, so the round only waits on the Done taps below.
        Options.autoSkipCombat.Value = true;
        CreateGame("Bug Hunt");
        PhotonPlayer vasquez = PhotonNetwork.StandIn.AddRemotePlayer("Vasquez");
        Run(1f);
        // While Vasquez is not ready, StartGame is disabled and tapping it leaves the lobby in
        // place.
        Assert.False(Interactable("StartGame"));
        Tap("StartGame");
        Assert.Equal("GameLobby", ActiveMenu);

        PhotonNetwork.StandIn.SetReady(vasquez, true);
        Run(0.5f);
        Assert.Equal("READY", SlotText(2, "Ready"));
        Assert.True(Interactable("StartGame"));
        // Readiness can be withdrawn, which disables StartGame again.
        PhotonNetwork.StandIn.SetReady(vasquez, false);
        Run(0.5f);
        Assert.False(Interactable("StartGame"));
        PhotonNetwork.StandIn.SetReady(vasquez, true);
        Run(0.5f);

        // Vasquez chose no division: its client picks one that is free when the owner starts (with this seed, Command,
        // whose Requisition asks Vasquez for targets at the start: Vasquez passes on it)
        Random.InitState(5);
        Tap("StartGame");
        // Starting the game closes the room and hides it from the list.
        Assert.False(PhotonNetwork.room.open || PhotonNetwork.room.visible);
        Assert.True(EngineHost.RunUntil(() => Game.currentPhase == GamePhase.ACQUIRE, 60f), "the game did not reach its first acquire phase");
        Run(1f);
        Assert.Equal(2, Game.instance.divisions.Count);
        Assert.NotNull(Game.DivisionForPlayer(Player.localPlayer));
        Division command = Game.DivisionForPlayer(Player.PlayerFor(vasquez));
        Assert.Equal(CardID.COMMAND, command.id);
        Assert.Equal(13, command.deck.Count + command.hand.Count); // its twelve and a dealt Xenosathem: Requisition took none
        // No menu is active once play begins.
        Assert.Null(ActiveMenu);

        // Vasquez passes wherever the game waits on every player; so does the owner
        foreach (GamePhase phase in new[] { GamePhase.ACQUIRE, GamePhase.DEPLOY, GamePhase.WRAP_UP })
        {
            // Each phase is given up to 200 seconds; the failure message names the phase and
            // combat phase the game is in.
            Assert.True(EngineHost.RunUntil(() => Game.currentPhase == phase, 200f), "no " + phase + ", at " + Game.currentPhase + "/" + Game.combatPhase);
            Tap("Done");
            // Dialog returns a false value when no dialog is shown, so CONFIRM is tapped only when
            // a warning appears.
            if (Dialog<DialogBox>()) Tap("CONFIRM");
        }
        Assert.True(EngineHost.RunUntil(() => Game.currentPhase == GamePhase.ACQUIRE, 10f), "no second round");
        Assert.Equal(2, Game.round);
        NoErrors();
    }

    // A hand card that another division comes to own while it is dragged (its owner set over the network) is let go: it
    // goes back to its place in the hand.
    [Fact]
    public void AHandCardThatAnotherDivisionOwnsWhileDraggedGoesBackToTheHand()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        PhotonPlayer vasquez = StartWithVasquez();
        Run(1f);
        Division mine = Game.DivisionForPlayer(Player.localPlayer);
        // The card's place in the hand is recorded first so the test can check later that the card
        // returned to it.
        Card card = mine.hand.cards.First(c => c.type == CardType.RESOURCE);
        Vector3 place = card.view.transform.position;
        Input.SetPointer(card.view.gameObject);
        Input.PointerDown();
        EngineHost.Frame();
        // Moving the pointer over the first nortec slot of the lane while the button is held drags
        // the card away from its place.
        Input.SetPointer(mine.lane.nortecSlots[0].view.gameObject);
        Run(0.5f);
        Assert.NotEqual(place, card.view.transform.position);
        // The owner changes while the card is still being dragged, before the pointer is released.
        card.Owner = Game.DivisionForPlayer(Player.PlayerFor(vasquez));
        Run(0.5f);
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        Run(1f);
        // After the release the card is still in the local hand, at the position it started from.
        Assert.Same(mine.hand, card.container);
        Assert.Equal(place, card.view.transform.position);
        NoErrors();
    }

    [Fact]
    public void QuitGameLeavesTheGameForTheNewGameScreen()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        Tap("QuitGame");
        Assert.Equal("NewGame", ActiveMenu);
        Assert.Null(PhotonNetwork.room);
        Assert.Empty(PhotonNetwork.GetRoomList());
        // Quitting destroys the game, so Game.instance compares as false.
        Assert.False(Game.instance);

        Tap("CREATE GAME");
        Tap("OK");
        Tap("NORMAL");
        Tap("OK");
        Assert.Equal("GameLobby", ActiveMenu);
        // Escape in a lobby leaves it just as QuitGame does.
        Key(KeyCode.Escape);
        Assert.Equal("NewGame", ActiveMenu);
        Assert.Null(PhotonNetwork.room);
        NoErrors();
    }

    [Fact]
    public void ALostConnectionIsRetriedUntilTheLobbyIsReachedAgain()
    {
        StartAppAs("Ranger");
        Tap("PLAY");
        // The connection drops while the NewGame screen is shown.
        PhotonNetwork.StandIn.LoseConnection();
        Run(0.1f);
        Assert.Contains("Status: Connection error. Please check your Internet connection. Retrying in 2 seconds", log);
        Assert.False(Interactable("CreateGame"));
        // The retry waits 2 seconds, so at about 1.6 seconds the app is still not ready.
        Run(1.5f);
        Assert.False(NetworkManager.ready);
        // By about 2.6 seconds the retry has reconnected and CreateGame is enabled again.
        Run(1f);
        Assert.True(NetworkManager.ready);
        Assert.True(Interactable("CreateGame"));
        Assert.Equal("Connection established!", Object.FindObjectOfType<StatusPanel>().text.text);
        NoErrors();
    }

    [Fact]
    public void ALostConnectionLeavesALobbyForTheNewGameScreenAndAGameWithADialogForTheMainMenu()
    {
        StartAppAs("Ranger");
        CreateGame("Bug Hunt");
        PhotonNetwork.StandIn.LoseConnection();
        Run(0.1f);
        // A connection lost in a lobby returns the player to the NewGame screen with no room.
        Assert.Equal("NewGame", ActiveMenu);
        Assert.Null(PhotonNetwork.room);

        // The app reconnects within 10 seconds, after which a new game can be created and started.
        Assert.True(EngineHost.RunUntil(() => NetworkManager.ready, 10f), "not connected again");
        Tap("CREATE GAME");
        Tap("OK");
        Tap("NORMAL");
        Tap("OK");
        StartWithVasquez();

        PhotonNetwork.StandIn.LoseConnection();
        Run(0.1f);
        // A connection lost during play destroys the game and shows a dialog; its OK leads back to
        // the main menu.
        Assert.False(Game.instance);
        Assert.Equal("You have been disconnected, please check your internet connection and try again.", Dialog<DialogBox>().text.text);
        Tap("OK");
        Assert.True(EngineHost.RunUntil(() => ActiveMenu == "MainMenu", 10f), "the main menu did not show");
        NoErrors();
    }
}
