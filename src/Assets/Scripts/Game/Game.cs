using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;

using ExtensionMethods;

[RequireComponent(typeof(PhotonView))]
public class Game : Photon.MonoBehaviour, IEventListener {

	// the maximum number of players for a room
	public const int MAX_PLAYERS = 4;

	public Game.GameState currentPhaseState;

	// the high level game phase going on currently
	public static GamePhase _currentPhase = GamePhase.PRE_GAME;

	// the fine level, turn by turn combat state
	public static CombatPhase _combatPhase = CombatPhase.REVEAL;
	public static int wave = 1, round = 1, baseHP = 15;
	public static bool soloPlay = false;

	public bool DEBUG_MODE;

	public static GameStartMode gameStartMode = GameStartMode.NORMAL;
	public static Game.GameState stateToLoad = null;
	public int currentDivision = 0;

	// the room of this game
	protected Room room;

	public static Game instance;

	// the top level deck for the hive cards
	public static List<CardIDContainer> hiveDecks;

	// the top level decks for the player cards
	public static List<DashboardDeck> itemDecks;
	public static List<DashboardDeck> troopDecks;
	public static CardContainer heroicTroopsDeck;

	// the divisions in the game
	public List<Division> orderedDivisions;

	// the active difficulty of the game
	protected GameDifficulty difficulty = GameDifficulty.NORMAL;

	// the allowed expansions for this particular game
	protected List<Expansion> expansions = new List<Expansion>();

	protected List<ExpansionID> allowedExpansions = new List<ExpansionID>();

  /// <summary>
  /// -1 means no first division has been chosen yet; NextPhase picks one at random on the first
  /// DRAW.
  /// </summary>
  public int firstDivision = -1;

  // the players participating in the game
  public Player[] players = new Player[MAX_PLAYERS];

  public List<Division> divisions = new List<Division>(4); // player's divisions
	protected List<CardID> itemsBag = new List<CardID>(); // The items bag from which to pull item cards.

  /// <summary>
  /// A closed slot lowers room.maxPlayers and is skipped when seating new players.
  /// </summary>
  private bool[] closedSlots = new bool[MAX_PLAYERS];

	// A queue of abilities that are currently being processed.
	private List<Ability> pendingAbilities = new List<Ability>();

	// a temporary value to hold the currently revealed enemy, so if it changes during combat
	// this value will be updated
	public static Card revealedEnemy;

	// holds enemies revealed during combat, that need to be dealt with on the next wrap-up phase
	private List<Card> revealedEnemies = new List<Card>();

	private CombatPhase lastCombatPhase = CombatPhase.NONE;
	/// <summary>
	/// Set on ABILITY_TRIGGERED and reset at the start of each Fight; when set, the fight waits
	/// longer.
	/// </summary>
	private bool abilityTriggered;

	// does something for a fight
	private IEnumerator DoFightCoroutine = null;
	/// <summary>
	/// While true, ReadyCheck does not advance any phase.
	/// </summary>
	protected bool pauseCheck = false;

	/// <summary>
	/// Restores scalar state and expansions from a save. orderedDivisions is rebuilt by id, and an
	/// id with no matching division gives a null entry.
	/// </summary>
	public void LoadState(Game.GameState state)
	{
		// load expansions
		allowedExpansions = state.allowedExpansions;
		var exps = new List<Expansion>();
		foreach (var e in allowedExpansions) {
			exps.Add (ExpansionManager.GetByID(e));
		}
		// Assigned through the property, so on the master the core game is added and the list is
		// broadcast.
		Expansions = exps;

		// load basic stuff
		wave = state.wave;
		round = state.round;
		baseHP = state.baseHP;
		difficulty = state.difficulty;
		firstDivision = state.firstDivision;
		currentDivision = state.currentDivision;

		// order the divisions
		orderedDivisions = new List<Division>();
		for (var ordered = 0; ordered < state.orderedDivision.Count; ordered++) {
			orderedDivisions.Add (divisions.Find( d => d.id == state.orderedDivision[ordered] ));
		}
	}

	//
	// static accessors
	//
	public static GamePhase currentPhase {
		get {
			return _currentPhase;
		}
		set {
			UnityEngine.Debug.LogFormat ("Changing currentPhase from {0} to {1}", _currentPhase, value);
			_currentPhase = value;
		}
	}

	public static CombatPhase combatPhase {
		get {
			return _combatPhase;
		}
		set {
			UnityEngine.Debug.LogFormat ("COMBAT_PHASE from {0} to {1}", _combatPhase, value);
			_combatPhase = value;
		}
	}


	/// <summary>
	/// Only records the state; it is applied during the later setup steps.
	/// </summary>
	public static void LoadGame(Game.GameState state)
	{
		gameStartMode = GameStartMode.LOAD;
		stateToLoad = state;
	}

  // load all our game objects and set things up for a new game!
  public static void Initialize()
  {
		// Only the master creates the scene-owned Game object.
		if (!PhotonNetwork.isMasterClient) {
			Debug.LogError ("Major error, non-master client tried to initialize a game!");
			return;
		}

    // create the game and initialize all the game settings
    PhotonNetwork.InstantiateSceneObject("Game/Game", Vector3.zero, Quaternion.identity, 0, null);

    // start receiving chat messages
    Chat.Initialize();

		// instantiate the local player for the master
		Game.instance.CreateLocalPlayer (0);
  }

  void OnPhotonInstantiate(PhotonMessageInfo info)
  {
    room = PhotonNetwork.room;
    // Each client assigns instance here, when the scene object reaches it.
    instance = this;

		// reset all the game data for a new game :D
		expansions.Add(ExpansionManager.CoreGame);
		Expansions = expansions;

		Difficulty = difficulty;

		Game.currentPhase = GamePhase.PRE_GAME;
		Game.combatPhase = CombatPhase.REVEAL;
		Game.wave = 1;
		Game.round = 1;
		// The difficulty's numeric value is the starting HP; SetupGame recomputes it as that value
		// times the number of divisions.
		Game.baseHP = (int)difficulty;
		Game.hiveDecks = null;
		Game.troopDecks = null;
		Game.itemDecks = null;
		Game.revealedEnemy = null;

		revealedEnemies.Clear ();
  }

  public static void StartGame()
  {
		if (!PhotonNetwork.isMasterClient) {
			Debug.LogError ("ERROR! StartGame called on non-master!");
			return;
		}

		// hide the room
		PhotonNetwork.room.open = false;
		PhotonNetwork.room.visible = false;

		// clear out readies
		foreach (var p in instance.players) {
			if (p) {
				p.SetReady (false);
			}
		}

		// wait for all players to be ready
		instance.StartCoroutine (instance.InitDivisions());
  }

	// do some networking magic to sync up all the other divisions and make sure they are all valid!
	private IEnumerator InitDivisions()
	{
		ClearReadies ();

		// go through the players that have no divisions and are actual players and give them one!
		foreach (var player in players) {
			var div = DivisionForPlayer (player);
			if (player && !div) {
				StatusPanel.ShowMessage ("Randomizing Division for " + player.name, StatusMessageType.NORMAL, 0);

				// tell the new player to create the division randomly
				photonView.RPC ("RPC_RandomizeDivision", player.photonPlayer);
				// Waits with no timeout, one player at a time.
				while (!player.ready)
					yield return null;

				Debug.Log ("Division Randomized for " + player.name + " : " + DivisionForPlayer(player));
			}
		}

		// start the lame animation to start this bad boy!
		instance.photonView.RPC ("RPC_StartGame", PhotonTargets.All);
	}

	// picks a random available division for the local player
	[PunRPC]
	private void RPC_RandomizeDivision()
	{
		var p = Player.localPlayer;

		// find all the divisions that are available from all expansions!
		List<Division> divisions = new List<Division>();
		foreach (var expansion in ExpansionManager.AvailableExpansions()) {
			if (!IsExpansionAllowed (expansion))
				continue;

			foreach (var d in expansion.divisions) {
				if (d.IsAvailable)
					divisions.Add (d);
			}
		}

		// Needs at least one available division; Random.Range with ints excludes its max.
		var profile = divisions [UnityEngine.Random.Range (0, divisions.Count)];
		Debug.Log ("Randomized division: " + profile.id);
		SelectDivision (profile.id, p.photonPlayer);
		Player.localPlayer.SetReady (true);
	}

	// once all the divisions are created, do this fancy bit of code to start the game.
	[PunRPC]
	protected void RPC_StartGame()
	{
		if (PhotonNetwork.isMasterClient) {
			StartCoroutine (WaitToStart());
		}

		NotificationCenter.AddListener (instance, Notification.HIVE_REVEALED);
		NotificationCenter.AddListener (instance, Notification.DIVISION_REMOVED);
		NotificationCenter.AddListener (instance, Notification.ABILITY_TRIGGERED);
		NotificationCenter.AddListener (instance, Notification.ABILITY_PLAYED);
		NotificationCenter.AddListener (instance, Notification.ABILITY_CANCELED);

		StartCoroutine (LoadGameLevel ());
	}

	// loads the game's main level
	protected virtual IEnumerator LoadGameLevel()
	{
		// show loading banner
    StatusPanel.ShowMessage("Loading game level...", StatusMessageType.NORMAL, 0);

    yield return StartCoroutine(XenoShyftApp.StartGame("Game"));

    Debug.Log("Level Loaded, readying up");
    if (divisions.Count > 1)
    {
      StatusPanel.ShowMessage("Level loaded, waiting for other players...", StatusMessageType.NORMAL, 0);
    }

		Player.Ready = true;


	}

	// wait for the game to be ready to start. when it is, start it!
	IEnumerator WaitToStart()
	{
		ClearReadies ();

		// Polls every 0.3 s.
		while (!PlayersReady)
			yield return new WaitForSeconds (0.3f);

		Debug.Log ("All Players Ready, should initialize everything!");

		// Cleared again so the ready round in RPC_SetupGame starts fresh.
		ClearReadies ();

		yield return new WaitForSeconds (0.1f);

		StartCoroutine (SetupGame ());
	}

	// the master client will set up the game states
	IEnumerator SetupGame()
	{
    // initialize game controllers
    Debug.Log("Setting up game...");
    // Other clients start their GameController setup without being awaited; the master waits only
    // for its own.
    photonView.RPC("RPC_InitializeGameController", PhotonTargets.Others);
    yield return StartCoroutine(GameController.Initialize());

		// go ahead and initialize the divisions in the game
    baseHP = 0;
    StatusPanel.ShowMessage("Initializing Divisions", StatusMessageType.NORMAL, 0);
		foreach (var div in divisions) {
			// On load, divisions are set up without new-game content, and LoadState then restores
			// the saved values.
			div.SetupGame(gameStartMode != GameStartMode.LOAD);
			// For example, a difficulty value of 15 with 3 divisions gives baseHP 45.
			baseHP += (int)difficulty;
		}

		// LoadState runs after divisions exist because it looks them up by id.
		if (gameStartMode == GameStartMode.LOAD) {
			LoadState (stateToLoad);
		}

		// create all decks
    StatusPanel.ShowMessage("Initializing Item Decks", StatusMessageType.NORMAL, 0);
    yield return StartCoroutine(SetupItemDecks());

    StatusPanel.ShowMessage("Initializing Hive Decks", StatusMessageType.NORMAL, 0);
    yield return StartCoroutine(SetupHiveDecks());


		// now that everything is setup on the master client, lets setup everything on all the clients
		photonView.RPC ("RPC_SetupGame", PhotonTargets.All);
	}

	[PunRPC]
	protected void RPC_SetupGame()
	{
		StatusPanel.ShowMessage ("Game Ready. Waiting for all Players...", StatusMessageType.NORMAL, 0);

		// set up the board, hive things!
		GameController.instance.SetupBoard (0);

		// load the saved state if needed
		if (gameStartMode == GameStartMode.LOAD) {
			var state = stateToLoad;

			currentPhase = state.currentPhase;
			combatPhase = state.combatPhase;

			// load in the major states!
			for (int i = 0; i < divisions.Count; i++) {
				// Saved divisions are matched by index, so divisions must be in the same order as
				// when saved.
				divisions[i].LoadState (state.divisions[i]);
			}

			NotificationCenter.Announce (Notification.GAME_START);
			if (currentPhase == GamePhase.DRAW)
				NotificationCenter.Announce (Notification.ROUND_STARTED, round);
			NotificationCenter.Announce (Notification.PHASE_STARTED, (int)currentPhase);

			// load in abilities if any
			for (int i = 0; i < divisions.Count; i++) {
				divisions[i].LoadAbilitiesState (state.divisions[i]);
			}

			// After a load, players start unready.
			Player.Ready = false;
		}

    // start the ready check, because why wouldnt we need that
		StartCoroutine (ReadyCheck ());

		// if this is a new game, we should ready up now! :D
		if (gameStartMode != GameStartMode.LOAD) {
			Player.Ready = true;

			var dict = new Dictionary<string, object>();
			dict.Add("divisionCount", divisions.Count);
			dict.Add("expansions", expansions.Count);
			dict.Add("difficulty", difficulty.ToString());
			dict.Add("solo", soloPlay);
			dict.Add("tutorial", (gameStartMode == GameStartMode.TUTORIAL));
			UnityEngine.Analytics.Analytics.CustomEvent ("GameStarted", dict);

			// track selections
			foreach (var div in divisions) {
				dict.Clear ();
				dict.Add ("division", div.title);
				UnityEngine.Analytics.Analytics.CustomEvent ("DivisionSelected", dict);
			}
			foreach (var exp in expansions) {
				// dont track the core game
				if (exp.id == ExpansionID.CORE_GAME)
					continue;

				dict.Clear ();
				dict.Add ("expansion", exp.title);
				UnityEngine.Analytics.Analytics.CustomEvent ("ExpansionSelected", dict);
			}
		

		}
		else {
			// Load mode is used up here; later starts are normal.
			gameStartMode = GameStartMode.NORMAL;
			currentPhaseState = stateToLoad;
			stateToLoad = null;

			UnityEngine.Analytics.Analytics.CustomEvent("GameLoaded", new Dictionary<string, object>
				{
					{ "divisionCount", divisions.Count },
					{ "round", round },
					{ "wave", wave.ToString() }
				});
		}
	}

  [PunRPC]
  protected void RPC_InitializeGameController()
  {
    StatusPanel.ShowMessage("Initializing Control Interface", StatusMessageType.NORMAL, 0);
    StartCoroutine(GameController.Initialize());
  }

  // loads up the item cards into the item decks and mixes it up
  protected virtual IEnumerator SetupItemDecks()
	{
		if (gameStartMode == GameStartMode.LOAD) {
			var state = stateToLoad;

			itemsBag = state.itemsBag;

			for (int i = 0; i < itemDecks.Count; i++) {
				var deck = itemDecks [i];
				// Item decks and saved deck states are paired by index.
				deck.LoadState (state.itemDecks[i], true);
			}
			SyncItemsBag ();
			yield break;
		}
		else {
      itemsBag.Clear();
	
		  int initialItemDecks = 0;
			foreach (var e in expansions) {
				initialItemDecks += e.InitializeItems (itemsBag);
			}

			// shuffle the bag up
			for (int i = 0; i < itemsBag.Count; i++) {
				var temp = itemsBag [i];
				int randomIndex = UnityEngine.Random.Range (i, itemsBag.Count);
				itemsBag [i] = itemsBag [randomIndex];
				itemsBag [randomIndex] = temp;
			}

			// initialize "starting" cards
			foreach (var d in divisions) {
				if (d.startingCards.Length > 0) {
					// A first starting card of RANGER means each starting card is instantiated on
					// its own. Any other first card fills a 5-card dashboard deck, and
					// startingCards.Length cards are drawn from it.
					if (d.startingCards[0] == CardID.RANGER) {
						// initialize decks individually
						for (int i = 0; i < d.startingCards.Length; i++) {
							var card = PhotonNetwork.InstantiateSceneObject (Card.PathForID (d.startingCards [i]), Vector3.zero, Quaternion.identity, 0, null);
							d.deck.AddCard (card.GetComponent<Card> ());
							yield return null;
						}
					}
					else {
						// initialize dashboard decks
            DashboardDeck deck = itemDecks [initialItemDecks];
            deck.card_id = d.startingCards [0];
            deck.cardCount = 5;
						yield return StartCoroutine (deck.Initialize ());
						// List.Remove drops only the first matching ID from the bag.
						itemsBag.Remove (d.startingCards [0]);

						for (int i = 0; i < d.startingCards.Length; i++) {
							var c = deck.TopCard;
							deck.RemoveCard (c);
							d.deck.AddCard (c);
						}

						initialItemDecks++;
					}
					d.deck.Shuffle ();
				}
				yield return new WaitForSeconds (0.1f);
			}

      // initalize debug items
      if (XenoDebugger.instance) {
        foreach (var id in XenoDebugger.instance.debugItemCards) {
          itemsBag.Remove (id);
          DashboardDeck testDeck = itemDecks [initialItemDecks];
          testDeck.card_id = id;
          testDeck.cardCount = 5;
          yield return StartCoroutine (testDeck.Initialize ());
          initialItemDecks++;
        }

        foreach (var id in XenoDebugger.instance.debugTrashedCards) {
          var card = PhotonNetwork.InstantiateSceneObject (Card.PathForID (id), Vector3.zero, Quaternion.identity, 0, null);
          Card troopCard = card.GetComponent<Card> ();
          GameController.instance.activeDivision.deck.Trash (troopCard);
        }
      }

			// set up all item decks needed to have 
			for (int i = initialItemDecks; i < itemDecks.Count; i++) {
				DashboardDeck deck = itemDecks [i];
				deck.card_id = itemsBag [0];
        deck.cardCount = 5;
				yield return StartCoroutine (deck.Initialize ());
				itemsBag.Remove (itemsBag [0]);
			}

			// dump the upgraded cards on, to multiply certain cards in the deck
			for (int i = 0; i < itemDecks.Count; i++) {
				DashboardDeck deck = itemDecks [i];
				foreach (var e in expansions)
					e.AddUpgradedItemToDeck (deck);
			}
		}

    SyncItemsBag ();
	}

  private IEnumerator RefillItemDecks()
  {
    foreach (var deck in itemDecks)
    {
      if (deck.Count == 0)
      {
        deck.card_id =  itemsBag[0];
        deck.cardCount = 5;
        itemsBag.Remove(itemsBag[0]);
        yield return StartCoroutine(deck.Initialize());

				// dump the upgraded cards on, to multiply certain cards in the deck
				foreach (var e in expansions)
					e.AddUpgradedItemToDeck (deck);
      }
    }

    SyncItemsBag ();
  }

  private void SyncItemsBag()
  {
    var list = new List<int>();
    foreach (var item in itemsBag) {
      list.Add((int)item);
    }

    // Sent as an int array and cast back to CardID in RPC_SyncItemsBag.
    photonView.RPC("RPC_SyncItemsBag", PhotonTargets.Others, new object[] {list.ToArray()});
  }

  [PunRPC]
  private void RPC_SyncItemsBag(int[] itemIDs)
  {
    itemsBag = new List<CardID>();
    foreach (var item in itemIDs)
      itemsBag.Add((CardID)item);
  }

  private IEnumerator SetupHiveDecks()
  {
		if (gameStartMode == GameStartMode.LOAD) {
			for (int wave = 0; wave < 3; wave++) {
				hiveDecks [wave].LoadState (stateToLoad.hiveDecks [wave]);
				yield return new WaitForSeconds (0.1f);
			}
			yield break;
		}

    List<CardID> hiveCards = new List<CardID>();
    List<CardID> bossCards = new List<CardID>();

		// how many bosses do we need in a deck?
		int numberOfBosses = 1;
		if (divisions.Count > 2)
			numberOfBosses = 2;

		if (expansions.Find (e => e.id == ExpansionID.HIVE_EXPANSION))
			numberOfBosses = 3;

    for (int wave = 0; wave < 3; wave++)
    {
			foreach (Expansion e in expansions) {
				if (wave == 0) {
					hiveCards.AddRange(e.hiveWave1);
					bossCards.AddRange (e.bossesWave1);
				}
				else if (wave == 1) {
					hiveCards.AddRange (e.hiveWave2);
					bossCards.AddRange (e.bossesWave2);
				}
				else if (wave == 2) {
					hiveCards.AddRange (e.hiveWave3);
					bossCards.AddRange(e.bossesWave3);
				}
				
			}

      foreach (CardID id in hiveCards) {
				// Every hive card ID goes into its wave's deck 4 times.
				for (int i = 0; i < 4; i++) {
					hiveDecks [wave].AddCardID (id);
				}
      }
			yield return null;

			// add the exact number of bosses required for the each wave
			for (int i = 0; i < numberOfBosses && bossCards.Count > 0; i++) {
				var bg = bossCards [Random.Range (0, bossCards.Count)];
				bossCards.Remove (bg);
				hiveDecks [wave].AddCardID (bg);
			}
			yield return null;

			// this shuffles the deck
			hiveDecks [wave].Shuffle ();

      // get ready for next wave
      hiveCards.Clear();
      bossCards.Clear();
    }

    if (XenoDebugger.instance) {
			// we should insert the debug items at the front of the deck, instead of the common
			// case where insert them at the end!
			int debugWaveIndex = XenoDebugger.instance.debugWave - 1;

			// put the debug items on top
			XenoDebugger.instance.debugEnemyCards.Reverse();
			foreach (var id in XenoDebugger.instance.debugEnemyCards) {
				hiveDecks [debugWaveIndex].AddCardID (id);
			}
    }
	}

  // just a shortcut to reset player's ready statuses
  void ClearReadies() {
		Player.Ready = false;
		foreach (var t in players) {
			if (t) {
				t.SetReady(false);
			}
		}
	}
  

	void CheckDeadCards()
	{
    foreach (Card card in Card.cards)
    {
      if ((card.type == CardType.TROOP || card.type == CardType.HIVE) && card.container
							&& card.container.type == ContainerType.LANE && card.IsDead)
      {
        Debug.LogError("Found dead card in lane: " + card, card);
        string cards = string.Empty;
        foreach (var c in CardsInCombat) {
          cards += c.name + " | ";
        }
        UnityEngine.Analytics.Analytics.CustomEvent("bugged_dead_unit", new Dictionary<string, object>
          {
            { "name", card.name }, { "container", card.container }, {"cardsInCombat: ", cards }
          });
					card.Trash(null, true);
      }
    }
	}

	// advance our phases! this is the game phases though, not the combat phases
	void NextPhase()
	{
		ClearReadies ();

		// work around so the first game notification actually traverses the network
		if (currentPhase == GamePhase.PRE_GAME && PhotonNetwork.isMasterClient)
			NotificationCenter.NetAnnounce (Notification.GAME_START);

		// send out that phase has ended
		NotificationCenter.NetAnnounce(Notification.PHASE_ENDED, (int)currentPhase);
    
    if(currentPhase == GamePhase.WRAP_UP)
    {
			NotificationCenter.NetAnnounce (Notification.ROUND_ENDED, round);
			// The wrap-up of round 9 ends the game in victory before the round counter advances.
			if (Round >= 9) {
				currentPhase = GamePhase.GAME_OVER;
				NotificationCenter.NetAnnounce (Notification.VICTORY);
				return;
			}
			Round++;
			// Wave advances when round reaches 4 or 7; round 1 is excluded.
			if (Round > 1 && Round % 3 == 1) {
				Wave++;
			}

			currentPhase = GamePhase.DRAW;

			var dict = new Dictionary<string, object>();
			// Round - 1 is the round that just ended.
			dict.Add("round", Round-1);
			dict.Add("divisionCount", divisions.Count);
			dict.Add("totalHP", baseHP);
			dict.Add("hpPerDivision", (float)baseHP/divisions.Count);
			UnityEngine.Analytics.Analytics.CustomEvent("RoundEnded", dict);
    }
		else {
			// Relies on GamePhase values being consecutive in play order.
			currentPhase = currentPhase + 1;

			// do wrap up crap
			if (currentPhase == GamePhase.WRAP_UP) {
				StartCoroutine (WrapUp ());
			}
		}

		if (currentPhase == GamePhase.DRAW) {
			// The first DRAW picks a random first division. After that it rotates by one and
			// wraps, so with 3 divisions, 2 becomes 0.
			if (firstDivision == -1) {
				firstDivision = Random.Range (0, divisions.Count);
			}
			else {
				firstDivision++;
				firstDivision = (firstDivision >= divisions.Count) ? 0 : firstDivision;
			}

			// order the divisions
			photonView.RPC ("RPC_OrderDivisionsForCombat", PhotonTargets.All, firstDivision);

			foreach (var division in divisions) {
				division.DrawTo6 ();
        division.TradeXenosathem();
			}
			NotificationCenter.NetAnnounce (Notification.ROUND_STARTED, round);
		}

		if (currentPhase == GamePhase.ACQUIRE) {
			// wave is 1-based, while troopDecks is 0-based.
			var deck = troopDecks [wave - 1];
			foreach (var division in divisions) {
				division.Xenosathem = 0;

				// When the troop deck runs out, the remaining divisions get no card.
				var g = deck.TopCard;
				if (g) {
					deck.RemoveCard (g);
					division.hand.AddCard (g);
				}
			}
		}

		if (currentPhase == GamePhase.DEPLOY) {
		}

		if (currentPhase == GamePhase.COMBAT) {
      StartCoroutine(StartCombat());
		}

		NotificationCenter.NetAnnounce (Notification.PHASE_STARTED, (int)currentPhase);

		CheckDeadCards ();
	}

  [PunRPC]
  protected void RPC_OrderDivisionsForCombat(int firstDivision)
  {
    this.firstDivision = firstDivision;
		currentDivision = 0;

		// create a queue of the proper order
		var queue = new Queue<Division>(divisions);
		// Rotates until firstDivision is at the front; [A,B,C] with firstDivision 2 becomes
		// [C,A,B]. firstDivision must be a valid index into divisions.
		while (queue.Peek () != divisions [firstDivision]) {
			queue.Enqueue (queue.Dequeue ());
		}

		// turn the queue into a list
		orderedDivisions = new List<Division> (queue);
  }

	IEnumerator StartCombat() {
		combatPhase = CombatPhase.COMBAT_START;

		// do hive lane draw
		var delay = 0f;
		foreach (var div in orderedDivisions) {
			div.lane.FillHiveLane (delay);
			div.lane.ReassignOwner ();
			delay += 0.5f;
		}
		yield break;
	}

	void NextCombatPhase()
	{
		ClearReadies ();
		foreach (Division division in divisions) {
			division.lane.ReassignOwner();
		}

		// clear out the enemy resolution if needed
		if (CurrentDivision.lane.hiveLane[0] && CurrentDivision.lane.hiveLane [0].IsDead) {
			revealedEnemy = null;
		}

		// if we are leaving the reveal phase, then resolve the reveal FXs!
		if (combatPhase == CombatPhase.REVEAL) {
			while (revealedEnemies.Count > 0) {
				revealedEnemies [0].ResolveRevealFXs ();
				revealedEnemies.RemoveAt (0);
			}
		}

		NotificationCenter.NetAnnounce (Notification.COMBAT_PHASE_ENDED, (int)combatPhase);

		CheckDeadCards ();

		// wait for pending abilities to finish
		if (pendingAbilities.Count > 0)
			return;

		// resume last phase
		if (lastCombatPhase != CombatPhase.NONE) {
			combatPhase = lastCombatPhase;
			lastCombatPhase = CombatPhase.NONE;

			NotificationCenter.NetAnnounce (Notification.COMBAT_PHASE_STARTED, (int)combatPhase);

			// immediantly fight, instead of "dealing" with the unexpected reveals
			if (combatPhase == CombatPhase.FIGHT)
				return;
		} else {
			// Relies on CombatPhase values being consecutive in play order.
			combatPhase = combatPhase + 1;
		}

		if (combatPhase > CombatPhase.WRAP_UP) {
			combatPhase = CombatPhase.REVEAL;
		}

		// WRAP_UP never stays current; this recurses straight away. With an empty hive lane it
		// moves to the next ordered division, or to NextPhase after the last one. Otherwise it
		// wraps back to REVEAL for the same division.
		if (combatPhase == CombatPhase.WRAP_UP) {
			if (CurrentDivision.lane.hiveLane.Count == 0) {
				currentDivision++;
				if (currentDivision >= orderedDivisions.Count) {
					NextPhase ();
					return;
				} else {
					NextCombatPhase ();
					return;
				}
			} else {
				NextCombatPhase ();
				return;
			}
		}

		if (combatPhase == CombatPhase.REVEAL) {
			StartCoroutine (Reveal ());
		}

		if (combatPhase == CombatPhase.REACTION) {
		}

		if (combatPhase == CombatPhase.FIGHT) {
			// A fight runs only when the front enemy is the one revealed and either the front
			// troop slot is filled or no troop remains. An empty front slot means Overrun; any
			// other case skips ahead.
			if (CurrentDivision.lane.hiveLane [0] && CurrentDivision.lane.hiveLane [0] == revealedEnemy
        && (CurrentDivision.lane.nortecSlots[0][0] || CurrentDivision.lane.NextTroop() == null)) {
				if (!CurrentDivision.lane.nortecSlots[0][0]) {
					StartCoroutine (Overrun ());
				} else {
					StartCoroutine (Fight ());
				}
			} else {
				NextCombatPhase ();
				return;
			}
		}

		if (combatPhase == CombatPhase.ADVANCEMENT) {
			StartCoroutine (Advancement ());
		}

		NotificationCenter.NetAnnounce (Notification.COMBAT_PHASE_STARTED, (int)combatPhase);
	}

	IEnumerator Reveal () {
		revealedEnemy = CurrentDivision.lane.hiveLane [0];

		// do not reveal anything until processing queue!
		if (!revealedEnemy)
			yield break;

		// Only a first reveal queues reveal effects; an enemy already revealed goes straight on.
		if (!revealedEnemy.revealed) {
			revealedEnemies.Add (revealedEnemy);
			pauseCheck = true;
			yield return this.StartTimedCoroutine (CurrentDivision.lane.Reveal (0), 0.6f);
      StartCoroutine(CombatView());

			// skip reaction step if the enemy has no reveal like effects!
			if (revealedEnemy.HasRevealFX && !revealedEnemy.revealCanceled) {
				// wait for everyone to read!
			}
			else {
				NextCombatPhase ();
			}
			pauseCheck = false;
			ClearReadies ();
		} else {
      StartCoroutine(CombatView());
			NextCombatPhase ();
		}
	}

	public static List<Card> CardsInCombat {
		get {
      // One static list is cleared and refilled on every read, so a held reference changes with
      // the next read.
      cardsInCombat.Clear ();
      if (Game.currentPhase != GamePhase.COMBAT)
        return cardsInCombat;

      Card enemyCard = instance.CurrentDivision.lane.hiveLane[0];
      Card troopCard = instance.CurrentDivision.lane.NextTroop();

      if (enemyCard) {
        cardsInCombat.Add(enemyCard);
        // An enemy that fights backwards is matched with the troop found in reverse order.
        if (enemyCard.fightsBackwards) {
          troopCard = instance.CurrentDivision.lane.NextTroop(null, true);
        }
      }
      if (troopCard) {
        cardsInCombat.Add(troopCard);
      }

			return cardsInCombat;
		}
	}

	IEnumerator Fight() {
		pauseCheck = true;

		abilityTriggered = false;
		NotificationCenter.NetAnnounce (Notification.FIGHT_ROUND_STARTED);

		// do fight, with a gracious timeout of 5 seconds
		DoFightCoroutine = DoFight ();
		// While DoFightCoroutine is non-null, ReadyCheck does not advance.
		yield return this.StartTimedCoroutine (DoFightCoroutine, 5f);
		DoFightCoroutine = null;

		if (abilityTriggered)
			yield return new WaitForSeconds (1f);

		NotificationCenter.NetAnnounce (Notification.COMBAT_FIGHT_ENDED);

		pauseCheck = false;
	}

	IEnumerator DoFight() {
		var enemy = CurrentDivision.lane.hiveLane [0];
    var troop = instance.CurrentDivision.lane.NextTroop(null, enemy.fightsBackwards);

		// dont go to fight phase at all if the enemy was canceled!
		var nortecAttacks = true;
		var hiveAttacks = true;

		yield return new WaitForSeconds (0.25f);
		if (abilityTriggered)
			yield return new WaitForSeconds (0.75f);

		// If either side is already dead, the fight ends without any attacks.
		if (!enemy.IsAlive || !troop.IsAlive)
			yield break;

		// When exactly one side has first strike, that side attacks alone, and the other answers
		// only if both cards are still alive. When both or neither have it, both attack together.
		if ((enemy.FirstStriking && !troop.FirstStriking) || (troop.FirstStriking && !enemy.FirstStriking)) {
			// do special first strike resolution
      if (enemy.FirstStriking) {
				nortecAttacks = false;
			}
			else {
				hiveAttacks = false;
			}

			// do first strike animations!
			photonView.RPC ("RPC_Fight", PhotonTargets.Others, hiveAttacks, nortecAttacks);
			yield return StartCoroutine (ClientFight (hiveAttacks, nortecAttacks));

			// switch the order of first strike
			nortecAttacks = !nortecAttacks;
			hiveAttacks = !hiveAttacks;

			// wait for everyone to be ready to resolve the other!
			yield return StartCoroutine (WaitToContinueCombat ());

			// now do the rest of the fight, if needed
			if (enemy.IsAlive && troop.IsAlive) {
				photonView.RPC ("RPC_Fight", PhotonTargets.Others, hiveAttacks, nortecAttacks);
				yield return StartCoroutine (ClientFight (hiveAttacks, nortecAttacks));
			}
		}
		else {
			// do regular old fight round!
			photonView.RPC ("RPC_Fight", PhotonTargets.Others, hiveAttacks, nortecAttacks);
			yield return StartCoroutine (ClientFight (hiveAttacks, nortecAttacks));
		}

		yield return StartCoroutine (WaitToContinueCombat ());

		// An out-of-turn reveal has reset combat to REVEAL; resolving this fight stops here.
		if (combatPhase == CombatPhase.REVEAL)       // combat was reset to reveal, stop resolving this fight
			yield break;
    NotificationCenter.NetAnnounce(Notification.FIGHT_ROUND_ENDED);

    CheckDeadCards();

		// reset the fight cycle if the same cards are still there!
    var newTroop = instance.CurrentDivision.lane.NextTroop(null, enemy.fightsBackwards);
    // When the same troop and enemy are still facing each other, combatPhase steps back one, so
    // the next NextCombatPhase re-enters FIGHT for another round.
    if (newTroop == troop && enemy == CurrentDivision.lane.hiveLane[0] && combatPhase != CombatPhase.REVEAL) {
			ClearReadies ();
			combatPhase = combatPhase - 1;
		}
	}

  IEnumerator WaitToContinueCombat() {

		// go ahead and wait for the processing queue
		while (!PlayersReady)
			yield return null;
  }

	IEnumerator ClientFight(bool hiveAttacks, bool nortecAttacks)
	{
		var enemy = CurrentDivision.lane.hiveLane [0];
    var troop = instance.CurrentDivision.lane.NextTroop(null, enemy.fightsBackwards);

    // Every client runs this for the animation, but only the master resolves combat.
    yield return StartCoroutine(CombatView());

    CombatCtx combat = new CombatCtx(enemy, troop, CurrentDivision.lane);
    combat.hiveAttacks = hiveAttacks;
    combat.nortecAttacks = nortecAttacks;

    

    // fighting one side... do the mega animation
    if (!hiveAttacks) {
      // draw out the fight
      yield return troop.view.StartCoroutine(troop.view.AnimateAttack(enemy.view));
    }
    else {
      // draw out the fight
      if (nortecAttacks) {
        // Not yielded, so the troop's attack animation runs alongside the enemy's.
        troop.view.StartCoroutine(troop.view.AnimateAttack(enemy.view));
      }
      
      yield return troop.view.StartCoroutine (enemy.view.AnimateAttack (troop.view));
    }


		if (PhotonNetwork.isMasterClient) {
			// start the fights!
			Card.ResolveCombat (combat);

			// wait a bit so the animation finishes
			yield return new WaitForSeconds (1.2f);
		}
	}

  [PunRPC]
  private void RPC_CombatView()
  {
    StartCoroutine(CombatView());
  }

	[PunRPC]
	private void RPC_Fight(bool hiveAttacks, bool nortecAttacks)
	{
		Debug.Log ("Received RPC_Fight");
		StartCoroutine (ClientFight (hiveAttacks, nortecAttacks));
	}

  public IEnumerator CombatView()
  {
    if (PhotonNetwork.isMasterClient)
    {
      photonView.RPC("RPC_CombatView", PhotonTargets.Others);
    }
    yield return StartCoroutine(GameController.CombatView());
  }

	IEnumerator Advancement() {
		pauseCheck = true;
		yield return this.StartTimedCoroutine (CurrentDivision.lane.Advancement (), 4f);
		pauseCheck = false;

		NextCombatPhase ();
	}

	// call this when the enemy advances, or "overruns" the game
	IEnumerator Overrun() {
		pauseCheck = true;

		var enemy = CurrentDivision.lane.hiveLane [0];

    yield return this.StartTimedCoroutine(CombatView(), 4f);

    // do an overrun, for player madness :D
    photonView.RPC ("RPC_Overrun", PhotonTargets.Others);
    yield return new WaitForSeconds (0.5f);

    yield return enemy.view.StartTimedCoroutine(enemy.view.AnimateAttack(), 4f);

    // deal the overrun damage to the base
    DealBaseDamage(enemy.Overrun());

		yield return new WaitForSeconds (0.5f);

		// The enemy is trashed only after its overrun damage has reached the base.
		enemy.Trash (null, true);

		pauseCheck = false;
	}

	[PunRPC]
	private void RPC_Overrun()
	{
    Card enemy = CurrentDivision.lane.hiveLane[0];
    enemy.view.StartCoroutine(enemy.view.AnimateAttack());
	}

  private IEnumerator WrapUp()
  {
    yield return StartCoroutine(RefillItemDecks());
  }

	// the delay to kick off the next player phase
	IEnumerator WaitForNextPhase()
	{
		yield return new WaitForSeconds (0.75f);
		NextPhase ();
	}

	IEnumerator ReadyCheck()
	{
    yield return new WaitForSeconds(2f);

    // Only the master advances phases. Checks run in order: base HP, game over, pending abilities,
    // pauseCheck, a running fight, then all players ready.
    while (true) // loop forever!
		{
			if (!PhotonNetwork.isMasterClient) {
				yield return new WaitForSeconds (1f);
				continue;
			}

			// check for gameover state
			// check to see if we have players to game_over!
			if (baseHP <= 0) {
        Debug.Log("Calling gameOver");
        currentPhase = GamePhase.GAME_OVER;
				NotificationCenter.NetAnnounce (Notification.GAME_OVER);
				yield break;
			}

			if (currentPhase == GamePhase.GAME_OVER) {
				yield break;
			}

			// check for unresolved abilities
			if (pendingAbilities.Count > 0) {
				yield return null;
				continue;
			}

			if (pauseCheck) {
				yield return null;
				continue;
			}

			if (DoFightCoroutine != null) {
				yield return null;
				continue;
			}

			

			// otherwise check for ready all players!
			if (PlayersReady) {
				// do global phase checks for stats and stuff. also advance player phases!
				if (currentPhase != GamePhase.COMBAT) {
            NextPhase();
        }
				else {
					NextCombatPhase ();
				}
			}

			yield return null;
		}
	}

  public static void DealBaseDamage(int dmg)
  {
    // Zero or negative damage sends no notification, and negative damage raises baseHP.
    baseHP -= dmg;
    if (dmg > 0) {
      NotificationCenter.NetAnnounce(Notification.BASE_TOOK_DAMAGE);
    }
  }

	// an implementation of the game notification listener
	public void Notify(Notification n, object data)
	{
    try {
		if (n == Notification.ABILITY_TRIGGERED) {
			abilityTriggered = true;

			// advance the ability queue
			object[] objs = (object[])data;
			var card = ((PhotonView)objs [0]).GetComponent<Card> ();
			int index = (int)objs [1];

			var ability = card.triggeredAbilities [index];

			if (card.type == CardType.ITEM) {
				var item = card as ItemCard;

				// Abilities of items equipped on hive cards never hold up the queue.
				if (item.equipee && item.equipee.type == CardType.HIVE) {
					// if the item is equipped on a hive card, dont add it to the queue!
					return;
				}
			}

			// Only abilities that need targets or an optional choice mark the owner unready and
			// wait in the queue.
			if (ability.numTargets > 0 || ability.optionalResolution) {
				card.owner.controller.SetReady (false);
				pendingAbilities.Add (ability);			
			}
		}

		// trigger ability played, for all games
		if (n == Notification.ABILITY_PLAYED) {
			object[] objs = (object[])data;
			var card = ((PhotonView)objs [0]).GetComponent<Card> ();
			int index = (int)objs [1];

			// Indexes outside triggeredAbilities are ignored.
			if (index >= 0 && index < card.triggeredAbilities.Count) {
				var ability = card.triggeredAbilities [index];
				pendingAbilities.Remove (ability);
			}
		}

		// trigger ability canceled, for all games
		if (n == Notification.ABILITY_CANCELED) {
			object[] objs = (object[])data;
			var card = ((PhotonView)objs [0]).GetComponent<Card> ();
			int index = (int)objs [1];

			if (index >= 0 && index < card.triggeredAbilities.Count) {
				var ability = card.triggeredAbilities [index];
				pendingAbilities.Remove (ability);
			}
		}

    // check hive revealed, instant kill trigger
    if (n == Notification.HIVE_REVEALED)
    {
			// out of turn combat rears its ugly head
      if (!PhotonNetwork.isMasterClient)
        return;

			if (currentPhase == GamePhase.COMBAT) {
				var hive = (Card)data;

				// only if this is a new card to be revealed
				if (hive != revealedEnemy) {
					Debug.LogFormat (hive, "Enemy '{0}' revealed out of turn, process it", hive);

					// out of turn reveal
					ClearReadies ();

					// set new reveal
					revealedEnemies.Add (hive);

					// do a little bugger to reset combat state, but save the last one to trigger rewind!
					lastCombatPhase = combatPhase;
					if (combatPhase > CombatPhase.REVEAL) {
						combatPhase = CombatPhase.REVEAL;

						NotificationCenter.NetAnnounce (Notification.COMBAT_PHASE_STARTED, (int)combatPhase);
          }
				}
			}
    }

    // update base hp for divsion removes
    if (n == Notification.DIVISION_REMOVED && PhotonNetwork.isMasterClient)
    {
      // divisions.Count + 1 stands for the count before removal. For example, baseHP 45 with 2
      // divisions left loses 15 and drops to 30.
      baseHP -= Mathf.FloorToInt((float)baseHP / (divisions.Count + 1));
    }
    } catch (System.Exception e) {
      Debug.LogException(e);
    }
	}

  // add and remove players to the game
	public static void AddPlayer(Player p, int slot) 
	{
		instance.players [slot] = p;
		p.transform.SetParent (instance.transform);
		CheckRoomVisibility ();
	}

	public static void RemovePlayer(Player p)
	{
		for (int i = 0; i < MAX_PLAYERS; i++) {
			if (instance.players [i] == p) {
				instance.players [i] = null;
				break;
			}
		}

		CheckRoomVisibility ();
	}

  public static void AddDivision(Division d)
  {
    Debug.Log("Division added: " + d);
    instance.divisions.Add(d);
  }

	// this also readjusts the first division
  public static void RemoveDivision(Division d)
  {
		if (PhotonNetwork.isMasterClient && currentPhase != GamePhase.PRE_GAME) {
			// figure out firstDivision index instantly before removing the division
			if (instance.firstDivision > instance.divisions.IndexOf(d) && instance.divisions.Contains(d)) {
				// a division before the first one shifts it down once removed; a leaving first one hands over to the next, at its index.
				instance.firstDivision--;
				instance.firstDivision = (instance.firstDivision >= instance.divisions.Count) ? 0 : instance.firstDivision;
			}

			// remove the leaving division, sayonara!!
			instance.divisions.Remove(d);

			// correct firstDivsion, and broadcast the result :D
			instance.firstDivision = (instance.firstDivision >= instance.divisions.Count) ? 0 : instance.firstDivision;
			if (instance.firstDivision == -1) {
				instance.firstDivision = Random.Range (0, instance.divisions.Count);
			}
			instance.photonView.RPC ("RPC_OrderDivisionsForCombat", PhotonTargets.All, instance.firstDivision);
		}
		else {
        	instance.divisions.Remove(d);
		}
  }

  // get the divsion that this player controls
  public static Division DivisionForPlayer(Player p)
  {
    foreach (var d in instance.divisions)
    {
      if (d.controller == p)
        return d;
    }
    return null;
  }

  //
  // Photon Stuff
  //

  public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    // Writes and reads must stay in the same order: baseHP, wave, round, phase, combat phase,
    // firstDivision, currentDivision.
    if (stream.isWriting)
    {
      // serialize health, because all clients need it for gamecontroller :D
      stream.Serialize(ref baseHP);
      stream.Serialize(ref wave);
      stream.Serialize(ref round);
      
			int temp = (int)Game.currentPhase;
			stream.Serialize(ref temp);

      temp = (int)Game.combatPhase;
      stream.Serialize(ref temp);

      stream.Serialize(ref firstDivision);
      stream.Serialize(ref currentDivision);
    }
    else
    {
      // update up health!
      stream.Serialize(ref baseHP);
      stream.Serialize(ref wave);
      stream.Serialize(ref round);

      int temp = 0;
      stream.Serialize(ref temp);
      Game.currentPhase = (GamePhase)temp;

      stream.Serialize(ref temp);
      Game.combatPhase = (CombatPhase)temp;

      stream.Serialize(ref firstDivision);
      stream.Serialize(ref currentDivision);
    }
  }

	public void AcquireCardRequest(NortecCard card, Division division)
  {
    photonView.RPC("RPC_AcquireCardRequest", PhotonTargets.MasterClient, card.photonView.viewID, division.photonView.viewID);
  }

	// function to request to acquire a specific card
	[PunRPC]
	protected void RPC_AcquireCardRequest(int cardViewID, int divisionViewID)
	{
		NortecCard card = PhotonView.Find(cardViewID).GetComponent<NortecCard>();
		Division division = PhotonView.Find(divisionViewID).GetComponent<Division>();

		// cancel if possible
		if (card.container.type != ContainerType.MARKET) {
			Debug.LogWarning ("Sorry, the card " + card + " is on container " + card.container + " from " + card.Owner);
			photonView.photonView.RPC ("RPC_CancelAcquireCard", division.controller.photonPlayer, cardViewID, card.container.photonView.viewID);
			return;
		}

		if (card.cost > division.Xenosathem && !DEBUG_MODE) {
			Debug.LogWarning ("Sorry, the division " + division + " cant afford card " + card);
			photonView.photonView.RPC ("RPC_CancelAcquireCard", division.controller.photonPlayer, cardViewID, card.container.photonView.viewID);
			return;
		}

		// remove xenosathem from the player
		if (!DEBUG_MODE)
			division.Xenosathem -= card.cost;

		photonView.photonView.RPC ("RPC_AcquireCard", division.controller.photonPlayer, cardViewID, divisionViewID);

		UnityEngine.Analytics.Analytics.CustomEvent("CardAcquired", new Dictionary<string, object>
			{
				{ "card", card.title }, { "cost", card.cost }
			});
	} 

	// failed to acquire card!
	[PunRPC]
	protected void RPC_CancelAcquireCard(int cardViewID, int containerID)
	{
		NotificationCenter.Announce(Notification.CARD_ACQUIRE_CANCELED, new object[] { cardViewID, containerID });
	}

	// acquired any card!
	[PunRPC]
	protected void RPC_AcquireCard(int cardViewID, int divisionViewID)
	{
		NotificationCenter.Announce (Notification.CARD_ACQUIRED, new object[] { cardViewID, divisionViewID });
	}

	public static void SelectDivision(CardID divisionID, PhotonPlayer p)
	{
		if (currentPhase != GamePhase.PRE_GAME)
			return;
    
    instance.photonView.RPC("RPC_SelectDivision", PhotonTargets.All, (int)divisionID, p);
  }

  [PunRPC]
  protected void RPC_SelectDivision(int divisionID, PhotonPlayer p)
  {
    // clear out players old identity as of the start of the game
    foreach (Division division in instance.divisions)
    {
      // Picking an id that is already present changes nothing; a different player picking it only
      // logs a warning.
      if ((int)division.id == divisionID)
      {
        Debug.Log("instance.divisions already contains that division!");

        // have a check here to make sure its the same damn photonPlayer, otherwise we have big problems if we got the RPCs out of order!!
        if (p != division.controller.photonPlayer)
          Debug.LogWarning("Division chosen twice, failing silently");
          
        return;
      }

      // if we are changing divisions before the start state, remove the old one!
      if (division.controller.photonPlayer == p && !soloPlay)
      {
        division.RemoveFromGame();
        break;
      }
    }

    if (!PhotonNetwork.isMasterClient)
      return;
    
    // the NONE card ID means to create an empty slot!
    if (divisionID == (int)CardID.NONE) {
      return;
    }

    // create a division for the right player
    int playerSlot = 0;
    for (playerSlot = 0; playerSlot < MAX_PLAYERS; playerSlot++)
    {
      if (instance.players[playerSlot] && instance.players[playerSlot].photonPlayer == p)
        break;
    }


    object[] data = { playerSlot };
    PhotonNetwork.InstantiateSceneObject("Cards/Divisions/" + ((CardID)divisionID).ToString(), Vector3.zero, Quaternion.identity, 0, data);
  }

	// toggle a particular slot open or close
	public static void ToggleSlot(int index)
	{
		// Buffered via the server, so late joiners replay the toggles in order.
		instance.photonView.RPC("RPC_ToggleSlot", PhotonTargets.AllBufferedViaServer, index);
	}

	[PunRPC]
	public void RPC_ToggleSlot(int index)
	{
		instance.closedSlots [index] = !instance.closedSlots [index];

		if (PhotonNetwork.isMasterClient) {
			var closedCount = 0;
			foreach (var b in closedSlots) {
				if (b == true)
					closedCount++;
			}

			// reset the max players for our netcode people!
			room.maxPlayers = MAX_PLAYERS - closedCount;
			CheckRoomVisibility ();
		}
	}

	// sees if we should be visible in the lobby or not
	static void CheckRoomVisibility()
	{
		var p = 0;
		for (int i = 0; i < MAX_PLAYERS; i++) {
			if (instance.players [i])
				p++;
		}

		// The room stays hidden once the game is past PRE_GAME.
		if (currentPhase != GamePhase.PRE_GAME) {
			instance.room.visible = false;
			return;
		}

		if (p == instance.room.maxPlayers) {
			instance.room.visible = false;
		}
		else {
			instance.room.visible = true;
		}
	}

	// creates a new, blank player slot for a new person to join us!
	[PunRPC]
	public void CreateLocalPlayer(int slot)
	{
		Debug.Log("CreateLocalPlayer RPC, slot: " + slot);
		Player.Initialize (slot);
	}

  // RPC functions for game settings
  [PunRPC]
  protected void RPC_SetPhase(int phase)
  {
    Game.currentPhase = (GamePhase)phase;
  }

  [PunRPC]
  protected void RPC_SetCombatPhase(int phase)
  {
    Game.combatPhase = (CombatPhase)phase;
  }

	// accessors!
	public static int Wave {
		get { return Game.wave; }
		set { instance.photonView.RPC ("RPC_SetWave", PhotonTargets.All, value); }
	}

	[PunRPC]
	protected void RPC_SetWave(int w)
	{
		Game.wave = w;
	}

	public static int Round {
		get { return Game.round; }
		set { instance.photonView.RPC ("RPC_SetRound", PhotonTargets.All, value); }
	}

	[PunRPC]
	protected void RPC_SetRound(int r)
	{
		Game.round = r;
	}
	
  //
  // photon events
  //
  private void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
    Debug.Log("OnPhotonPlayerConnected" + newPlayer.ID);
    if (PhotonNetwork.isMasterClient) {
			// find the first empty slot, and give it to them :D
			var i = 0;
			// Takes the first slot that is neither occupied nor closed.
			while (players [i] != null || closedSlots [i] == true)
				i++;
			
			photonView.RPC ("CreateLocalPlayer", newPlayer, i);
		}
  }

  private void OnPhotonPlayerDisconnected(PhotonPlayer oldPlayer) {
    Debug.Log("OnPhotonPlayerDisconnected " + oldPlayer.ID);

    if (PhotonNetwork.isMasterClient)
    {
      int i;
      for (i = 0; i < players.Length; i++)
      {
        if (players[i] != null && players[i].photonPlayer == oldPlayer)
          break;
      }

      if (i < players.Length)
        players[i] = null;
    }
  }

  private void OnLeftRoom()
	{
		// destroy the server version of this game upon leaving!
		Destroy (instance.gameObject); 
	}

  //
  // public getters!
  //

  public static bool IsSlotClosed(int index) {
    return instance.closedSlots [index];
  }

  // accessors
  public string name {
		get { return room.name; }
	}

  // returns true when everyone is ready!
  public static bool PlayersReady {
    get {
			foreach (var p in instance.players) {
				// Empty slots count as ready, so a game with no players reports true.
				if (p && !p.ready)
					return false;
			}

			return true;
		}
  }

  public Division CurrentDivision {
    get {
      // currentDivision indexes orderedDivisions, not divisions.
      return orderedDivisions [currentDivision];
    }
  }

	//
	// gets and sets for expansions!
	//

	public List<Expansion> Expansions {
		get { return expansions; }
		set {
			expansions = value;

			// reset game settings (duh!)
			// things are applied one way only, from master to all clients!
			if (PhotonNetwork.isMasterClient) {
				var d = new List<int> ();

				// The core game is always included in what gets broadcast.
				if (!expansions.Contains (ExpansionManager.CoreGame))
					expansions.Add (ExpansionManager.CoreGame);

				var ht = new ExitGames.Client.Photon.Hashtable ();
				string expansionData = string.Empty;
				foreach (var e in expansions) {
					if (expansionData.Length == 0) {
						// Expansion ids are joined with commas, with no trailing comma.
						expansionData += (int)e.id;
					} else {
						expansionData += "," + (int)e.id;
					}
					d.Add ((int)e.id);
				}

				ht ["expansions"] = expansionData;
				room.SetCustomProperties (ht);
				// Buffered so late joiners receive the expansions.
				photonView.RPC ("RPC_SetExpansions", PhotonTargets.AllBufferedViaServer, d.ToArray ());
			}
		}
	}

	public GameDifficulty Difficulty {
		get { return difficulty; }
		set {
			// set game settings for remote rooms
			difficulty = value;
			if (!PhotonNetwork.isMasterClient)
				return;

			var ht = new ExitGames.Client.Photon.Hashtable ();
			ht ["difficulty"] = (int)difficulty;
			room.SetCustomProperties (ht);
		}
	}

	public bool IsExpansionAllowed(Expansion e)
	{
		return allowedExpansions.Contains (e.id);
	}

	[PunRPC]
	protected void RPC_SetExpansions(int[] expansionIDs)
	{
		allowedExpansions.Clear ();
		foreach (var id in expansionIDs) {
			allowedExpansions.Add ((ExpansionID)id);
		}

		// The master keeps its own Expansion list; other clients rebuild theirs from the ids.
		if (!PhotonNetwork.isMasterClient) {
			expansions = new List<Expansion> ();
			foreach (var e in expansionIDs) {
				expansions.Add (ExpansionManager.GetByID ((ExpansionID)e));
			}
		}
	}

  public string PhaseName
  {
    get {
      string phaseName = string.Empty;
      switch (Game.currentPhase)
      {
        case GamePhase.PRE_GAME: phaseName = "Pre-game"; break;
        case GamePhase.GAME_START: phaseName = "Game Starting"; break;
        case GamePhase.DRAW: phaseName = "Draw Phase"; break;
        case GamePhase.ACQUIRE: phaseName = "Acquire Phase"; break;
        case GamePhase.DEPLOY: phaseName = "Deploy Phase"; break;
        case GamePhase.COMBAT: phaseName = "Combat Phase"; break;
        case GamePhase.WRAP_UP: phaseName = "Wrap-up Phase"; break;
        // GAME_OVER reads as a victory while baseHP is above zero.
        case GamePhase.GAME_OVER: phaseName = Game.baseHP > 0 ? "Victory" : "Defeat"; break;
      }
      return phaseName;
    }
  }

	public string CombatPhaseName
	{
		get {
			string phaseName = string.Empty;
			switch (Game.combatPhase)
			{
			case CombatPhase.REVEAL: phaseName = "Reveal"; break;
			case CombatPhase.FIGHT: phaseName = "Fight"; break;
			case CombatPhase.ADVANCEMENT: phaseName = "Advancement"; break;
			case CombatPhase.REACTION: phaseName = "Reaction"; break;
			case CombatPhase.WRAP_UP: phaseName = "Wrap-up"; break;
			case CombatPhase.COMBAT_START: phaseName = "Combat Start"; break;
			}
			return phaseName;
		}
	}

	// cards in combat cache
	private static List<Card> cardsInCombat = new List<Card>();

	/// <summary>
	/// Snapshot used for saving. allowedExpansions and itemsBag hold the same list objects as the
	/// game, while the others are rebuilt.
	/// </summary>
	[System.Serializable]
	public class GameState : System.IEquatable<Game.GameState> {
		public List<ExpansionID> allowedExpansions;

		public int wave = 1; 
		public int round = 1;
		public int baseHP = 15;

		public GamePhase currentPhase;
		public CombatPhase combatPhase;
		public GameDifficulty difficulty;

		public int firstDivision;
		public int currentDivision;
		public List<Division.DivisionState> divisions;
		public List<CardID> orderedDivision;
		public List<CardIDContainer.State> hiveDecks;
		public List<CardContainer.State> itemDecks, troopDecks;
		public CardContainer.State heroicDeck;
		public List<CardID> itemsBag; // The items bag from which to pull item cards.

		public GameState(Game game)
		{
			allowedExpansions = game.allowedExpansions;

			currentPhase = Game.currentPhase;
			combatPhase = Game.combatPhase;

			wave = Game.wave;
			round = Game.round;
			baseHP = Game.baseHP;
			difficulty = game.difficulty;

			firstDivision = game.firstDivision;
			currentDivision = game.currentDivision;
			
			divisions = new List<Division.DivisionState>();
			foreach (var d in game.divisions) {
				divisions.Add (new Division.DivisionState (d));
			}

			orderedDivision = new List<CardID> ();
			foreach (var d in game.orderedDivisions) {
				orderedDivision.Add (d.id);
			}

			hiveDecks = new List<CardIDContainer.State> ();
			foreach (var d in Game.hiveDecks) {
				hiveDecks.Add (new CardIDContainer.State (d));
			}

			itemDecks = new List<CardContainer.State> ();
			foreach (var d in Game.itemDecks) {
				itemDecks.Add (new CardContainer.State (d));
			}

			troopDecks = new List<CardContainer.State> ();
			foreach (var d in Game.troopDecks) {
				troopDecks.Add (new CardContainer.State (d));
			}

			heroicDeck = new CardContainer.State (Game.heroicTroopsDeck);

			itemsBag = game.itemsBag;
		}

		/// <summary>
		/// Logs the name of the first mismatched list or deck. Divisions and troop decks are also
		/// compared element by element by index.
		/// </summary>
		public bool Equals (Game.GameState other)
		{
			if (other == null)
				return false;

			if (!allowedExpansions.SequenceEqual(other.allowedExpansions)) {
				Debug.LogError ("allowedExpansions");
				return false;
			}

			if (currentPhase != other.currentPhase || combatPhase != other.combatPhase)
				return false;

			if (wave != other.wave || round != other.round || baseHP != other.baseHP ||
				difficulty != other.difficulty || firstDivision != other.firstDivision ||
				currentDivision != other.currentDivision) {
				return false;
			}

			for (int i = 0; i < divisions.Count; i++) {
				if(!divisions[i].Equals(other.divisions[i])) {
						Debug.LogError ("divisions " + i);
					return false;
				}
			}

			if (!divisions.SequenceEqual(other.divisions)) {
				Debug.LogError ("divisions");
				return false;
			}


			if (!orderedDivision.SequenceEqual (other.orderedDivision)) {
				Debug.LogError ("orderedDivision");
				return false;
			}

			if (!hiveDecks.SequenceEqual (other.hiveDecks)) {
				Debug.LogError ("hiveDecks");
				return false;
			}
			if (!itemDecks.SequenceEqual (other.itemDecks)) {
				Debug.LogError ("itemDecks");
				return false;
			}

			for (int i = 0; i < troopDecks.Count; i++) {
				if(!troopDecks[i].Equals(other.troopDecks[i])) {
					Debug.LogError ("troopDecks " + i);
					return false;
				}
			}
			if (!troopDecks.SequenceEqual (other.troopDecks)) {
				Debug.LogError ("troopDecks");
				return false;
			}
			if (!heroicDeck.Equals(other.heroicDeck)) {
				Debug.LogError ("heroicDeck");
				return false;
			}


			if (!itemsBag.SequenceEqual (other.itemsBag)) {
				Debug.LogError ("itemsBag");
				return false;
			}

			return true;
		}
	}
}
