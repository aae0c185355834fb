/*
 * Runs a scripted tutorial over a live game as an ordered list of steps, each showing text and
 * voice-over and then waiting either for the Next button or for game notifications. On GAME_START
 * it locks every card view, replaces the player's deck, seeds the first hive deck and starts step
 * 0. StartStep prepares the UI and game control for the current step and registers its completion
 * trigger. Notify counts matching notifications and calls NextStep once the count and
 * SpecialStepConditions both allow it. CustomInitStep and SpecialStepConditions switch on the step
 * index, and a victory dialog follows the last step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour, IEventListener {

	/// <summary>
	/// Filled in the inspector; its order has to match the hard-coded indices in CustomInitStep and
	/// SpecialStepConditions.
	/// </summary>
	public List<TutorialStep> steps = new List<TutorialStep>();
	public Text tutorialText;

	public Button btNext;
	public ScrollRect tutorialScroll;

	/// <summary>
	/// Index into steps, starting at 0; it equals steps.Count once the tutorial is over, when
	/// CurrentStep would throw.
	/// </summary>
	protected int currentStep;
	protected TutorialStep CurrentStep { get { return steps[currentStep]; } }

	protected GameController gameController;
	protected InGameUI inGameUI;
	protected bool panelOpen;
	/// <summary>
	/// Counts how often the current step's completion trigger has arrived; reset in StartStep.
	/// </summary>
	protected int currentTriggerCount;

	protected AudioSource voSource;

	/// <summary>
	/// Support AI division created at step 42 by SetupNewDivision; it is null before then, and
	/// steps 46 and 47 read its hand and lane.
	/// </summary>
	Division weaponsAI;


	/// <summary>
	/// Listens for game start, which runs the setup, and for every phase start, which locks the
	/// hand.
	/// </summary>
	void Awake() {
		NotificationCenter.AddListener(this, Notification.GAME_START);
		NotificationCenter.AddListener(this, Notification.PHASE_STARTED);
		Options.staticCameraMode.Value = false;
    }

    void OnEnable() {
        SetPanelOpen(true);
    }

	public void OnHelpClick() {
		SetPanelOpen(!panelOpen);
	}

	void FixedUpdate() {
		//Lock the phase timer so it doesn't start ticking when the player isn't
		// able to do anything
		if (inGameUI) {
			// inGameUI stays null until InitializeTutorial runs, so nothing is paused before the
			// game starts.
			inGameUI.PausePhaseTimer();
		}
	}

	void SetPanelOpen(bool open) {
        // Does nothing while the object is inactive or already in the requested state, so a call
        // that changes nothing never replays the animation.
        if(!gameObject.activeInHierarchy || panelOpen == open) { return; }
		panelOpen = open;
		if(panelOpen){
			GetComponent<Animation>().Play("GameChatPanelEnter");
		}else{
			GetComponent<Animation>().Play("GameChatPanelExit");
		}
	}

	public void OnNextClick() {
		NextStep();
	}

	void NextStep() {
		// Cuts off the current voice-over so it does not overlap the next step's.
		if(voSource && voSource.isPlaying) {
			voSource.Stop();
		}
		currentStep++;
		// Past the last step currentStep stays at steps.Count, and Notify checks for that before
		// using CurrentStep.
		if(currentStep >= steps.Count) {
			//Done!
			inGameUI.BringToFront();
			VictoryDialog prefab = Resources.Load<VictoryDialog>("UI/VictoryDialog");
			VictoryDialog victoryDialog = Instantiate<VictoryDialog>(prefab);
			victoryDialog.SetVictory(true);
			victoryDialog.text.text = "You have completed the tutorial.\n\n" +
				"You may now play a full game by choosing Quick Join or Solo Play from the New Game menu!" +
				"\n\nHave fun!";
			victoryDialog.buttonText.text = "EXIT TUTORIAL";
		} else {
			StartStep();
		}
	}

	void StartStep() {
		Options.staticCameraMode.Value = false;
		Options.hoverZoomMode.Value = false;

		//Init text and button
		currentTriggerCount = 0;
		TutorialStep step = CurrentStep;
		tutorialText.text = step.text;
		tutorialScroll.verticalNormalizedPosition = 1;
		// Skippable steps show Next and disable the GameController so the player only reads; other
		// steps hide Next and give control back, so the player has to perform the action that
		// fires the trigger.
		btNext.gameObject.SetActive(step.skippable);
		gameController.enabled = !step.skippable;
		gameController.ControlEnabled(!step.skippable);

       XenoShyftApp.instance.QueueDelayedAction(() => {
            gameController.ClearUndo();
		}, 0);

		inGameUI.ShowDoneButton(!step.hidesDoneButton);

		if(step.bringsUIToFront) {
			inGameUI.BringToFront();
		} else {
			inGameUI.SendToBack();
		}

		// With NONE no listener is added, so Notify never advances the step and only Next can.
		if(step.completionTrigger != Notification.NONE) {
			NotificationCenter.AddListener(this, step.completionTrigger);
		}

		// Per-step board changes, chosen by currentStep.
		CustomInitStep();


		//Lock the phase timer so it doesn't start ticking when the player isn't
		// able to do anything
		inGameUI.PausePhaseTimer();

		//VO
		if(step.voiceOver){
			// Stored so NextStep can stop it.
			voSource = SoundManager.PlayVO(step.voiceOver);
		}else{
			Debug.LogError("No voice-over for tutorial step " + (currentStep));
		}


	}

	public void Notify(Notification n, object data) {
		if(n == Notification.GAME_START) {
			// Removed on first receipt so setup runs only once; InitializeTutorial must come
			// before StartStep, which uses gameController and inGameUI.
			NotificationCenter.RemoveListener(this, Notification.GAME_START);
			InitializeTutorial();
			StartStep();
		}

		if(n == Notification.PHASE_STARTED) {
			// Each phase start locks every hand card; CustomInitStep unlocks only the cards a step
			// needs.
			foreach(Card c in Division.activeDivision.hand.cards) {
				c.view.interactable = false;
				c.view.enabled = false;
			}
		}

		// Example: with triggerCountToComplete 2, the first match makes the count 1 and nothing
		// else happens; the second makes it 2 and, if SpecialStepConditions holds, removes the
		// listener and starts the next step. A match while the condition fails still counts, so a
		// later match with the condition met advances at once.
		if(currentStep < steps.Count && n == CurrentStep.completionTrigger) {
			currentTriggerCount++;
			if(currentTriggerCount >= CurrentStep.triggerCountToComplete && SpecialStepConditions()) {
				NotificationCenter.RemoveListener(this, CurrentStep.completionTrigger);
				NextStep();
			}
		}
	}

	/// <summary>
	/// Cases are step indices, and steps without a case change nothing on the board. Each case
	/// unlocks only the card views the player should touch in that step and locks the ones used in
	/// earlier steps.
	/// </summary>
	void CustomInitStep() {
		switch(currentStep) {
		case 5:
			Division.activeDivision.view.Enabled = true;
			Division.activeDivision.view.interactable = true;
			break;
		case 7:
			Game.itemDecks[0].TopCard.view.Enabled = true;
			Game.itemDecks[0].TopCard.view.interactable = true;
			break;
		case 9:
			foreach(Card c in Division.activeDivision.hand.cards) {
				c.view.interactable = true;
				c.view.enabled = true;
			}
			Game.itemDecks[0].TopCard.view.interactable = false;
			Game.itemDecks[0].TopCard.view.enabled = false;
			Division.activeDivision.view.enabled = false;
			Division.activeDivision.view.interactable = false;
			break;
		case 13:
			Game.itemDecks[0].TopCard.view.interactable = true;
			Game.itemDecks[0].TopCard.view.Enabled = true;
			break;
		case 14:
			Game.itemDecks[0].TopCard.view.interactable = false;
			Game.itemDecks[0].TopCard.view.enabled = false;
			Game.troopDecks[3].TopCard.view.interactable = true;
			Game.troopDecks[3].TopCard.view.Enabled = true;
			break;
		case 15:
			Game.troopDecks[3].TopCard.view.interactable = false;
			Game.troopDecks[3].TopCard.view.enabled = false;
			Game.itemDecks[1].TopCard.view.Enabled = true;
			Game.itemDecks[1].TopCard.view.interactable = true;
			break;
		case 16:
			Game.itemDecks[1].TopCard.view.enabled = false;
			Game.itemDecks[1].TopCard.view.interactable = false;
			break;
		case 17:
			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.RANGER) {
					c.view.interactable = true;
					c.view.Enabled = true;
				}
			}
			break;
		case 18:

			// The Ranger that step 17 requires in this slot is locked before the shotgun is
			// unlocked.
			Division.activeDivision.lane.nortecSlots[0][0].view.interactable = false;

			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.MKIII_PLASMA_ARC_SHOTGUN) {
					c.view.interactable = true;
					c.view.Enabled = true;
				}
			}
			break;
		case 19:
			// Depends on step 17 having left a Ranger in this slot; the as-cast yields null for a
			// card that is not a Troop.
			Troop r = Division.activeDivision.lane.nortecSlots[0][0] as Troop;
			r.view.enabled = true;
			r.view.interactable = true;
			r.equipment[0].view.enabled = false;
			r.equipment[0].view.interactable = false;
			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.MILITIA) {
					c.view.interactable = true;
					c.view.Enabled = true;
				}
			}
			break;
		case 20:
			Division.activeDivision.lane.nortecSlots[0][0].view.interactable = false;
			Division.activeDivision.lane.nortecSlots[0][0].view.enabled = false;
			Division.activeDivision.lane.nortecSlots[1][0].view.enabled = false;
			Division.activeDivision.lane.nortecSlots[1][0].view.interactable = false;
			Division.activeDivision.lane.nortecSlots[2][0].view.enabled = false;
			Division.activeDivision.lane.nortecSlots[2][0].view.interactable = false;
			break;
		case 21:
			Player.Ready = true;
			break;
		case 22:
			Division.activeDivision.lane.nortecSlots[0][0].view.interactable = true;
			Division.activeDivision.lane.nortecSlots[0][0].view.enabled = true;
			break;
		case 25:
			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.MED_PACK) {
					c.view.interactable = true;
					c.view.Enabled = true;
				}
			}
			break;
		case 31:
			Troop newTroop = Division.activeDivision.lane.nortecSlots[0][0] as Troop;
			newTroop.view.enabled = true;
			newTroop.equipment[0].view.enabled = true;
			newTroop.equipment[0].view.interactable = true;
			break;
		case 38:
			Division.activeDivision.lane.nortecSlots[0][0].view.enabled = true;
			Division.activeDivision.lane.nortecSlots[0][0].view.interactable = true;
			Division.activeDivision.lane.nortecSlots[1][0].view.enabled = true;
			Division.activeDivision.lane.nortecSlots[1][0].view.interactable = true;
			break;
		case 42:
			// Adds the weapons-research AI division, which cases 46 and 47 depend on.
			SetupNewDivision();
			break;
		case 43:
			Game.itemDecks[3].TopCard.view.interactable = true;
			Game.itemDecks[3].TopCard.view.enabled = true;
			break;
		case 44:
			Game.itemDecks[3].TopCard.view.interactable = false;
			Game.itemDecks[3].TopCard.view.enabled = false;
			break;
		case 45:
			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.MILITIA) {
					c.view.interactable = true;
					c.view.Enabled = true;
				}
			}
			break;
		case 46:
			Division.activeDivision.lane.nortecSlots[0][0].view.interactable = false;
			Division.activeDivision.lane.nortecSlots[0][0].view.enabled = false;
			Division.activeDivision.lane.nortecSlots[1][0].view.interactable = false;
			Division.activeDivision.lane.nortecSlots[1][0].view.enabled = false;

			Card rifleCard = null;
			// Plays two rifles from the AI's hand onto the player's first two slots and then two
			// militia onto the AI's own slots 1 and 0. The hand is searched again before each
			// Play, and rifleCard is reused for the militia too.
			foreach(Card c in weaponsAI.hand) {
				if(c.id == CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE) {
					rifleCard = c;
					break;
				}
			}
			rifleCard.Play(Division.activeDivision.lane.nortecSlots[0]);

			foreach(Card c in weaponsAI.hand) {
				if(c.id == CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE) {
					rifleCard = c;
					break;
				}
			}
			rifleCard.Play(Division.activeDivision.lane.nortecSlots[1]);


			foreach(Card c in weaponsAI.hand) {
				if(c.id == CardID.MILITIA) {
					rifleCard = c;
					break;
				}
			}
			rifleCard.Play(weaponsAI.lane.nortecSlots[1]);
			// Only the militia played into slot 1 is locked; the one in slot 0 stays as Play
			// leaves it.
			rifleCard.view.interactable = false;
			rifleCard.view.enabled = false;

			foreach(Card c in weaponsAI.hand) {
				if(c.id == CardID.MILITIA) {
					rifleCard = c;
					break;
				}
			}
			rifleCard.Play(weaponsAI.lane.nortecSlots[0]);
			break;
		case 47:
			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.TSP_LIFEGUARD_ARMOR) {
					c.view.Enabled = true;
					c.view.interactable = true;
				}
			}
			break;
		case 49:
			foreach(Card c in Division.activeDivision.hand) {
				if(c.id == CardID.MED_PACK) {
					c.view.Enabled = true;
					c.view.interactable = true;
					// Only the first med pack found is unlocked, whereas step 25 unlocks every med
					// pack.
					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Adds a check to steps whose trigger alone is not enough; steps without a case always pass.
	/// Example: at step 12 a camera height of 260 keeps the step open, while 250 lets it finish.
	/// </summary>
	bool SpecialStepConditions() {
		bool conditionMet = true;
		switch(currentStep) {
		case 9:
			// Step 9 finishes only once no RESOURCE card is left in hand.
			foreach(Card c in Division.activeDivision.hand) {
				if(c.type == CardType.RESOURCE) {
					conditionMet = false;
					break;
				}
			}
			break;
		case 12:
			Vector3 pos = gameController.gameCamera.transform.position;
			conditionMet = pos.y <= 250;
			break;
		case 17:
			Card c1 = Division.activeDivision.lane.nortecSlots[0][0];
			if(!c1 || c1.id != CardID.RANGER) {
				conditionMet = false;
			}
			break;
		case 18:
			// The Ranger in the first slot must carry the shotgun as its first equipment; an empty
			// equipment list fails.
			Card c2 = Division.activeDivision.lane.nortecSlots[0][0];
			if(!c2 || c2.id != CardID.RANGER) {
				conditionMet = false;
			} else {
				Troop t1 = c2 as Troop;
				if(t1.equipment.Count <= 0 || t1.equipment[0].id != CardID.MKIII_PLASMA_ARC_SHOTGUN) {
					conditionMet = false;
				}
			}
			break;
		case 19:
			// All three slot checks run, and any one failing keeps the step open.
			Card c4 = Division.activeDivision.lane.nortecSlots[0][0];
			if(!c4 || c4.id != CardID.RANGER) {
				conditionMet = false;
			}
			Card c41 = Division.activeDivision.lane.nortecSlots[1][0];
			if(!c41 || c41.id != CardID.MILITIA) {
				conditionMet = false;
			}
			Card c42 = Division.activeDivision.lane.nortecSlots[2][0];
			if(!c42 || c42.id != CardID.MILITIA) {
				conditionMet = false;
			}
			break;
		case 22:
			if(Game.currentPhase != GamePhase.COMBAT || Game.combatPhase != CombatPhase.FIGHT) {
				conditionMet = false;
			}
			break;
		case 27:
			if(Game.currentPhase != GamePhase.COMBAT || Game.combatPhase != CombatPhase.FIGHT) {
				conditionMet = false;
			}
			break;
		case 31:
			if(!GameController.fullyZoomedCard || GameController.fullyZoomedCard.Card.id != CardID.MKIII_PLASMA_ARC_SHOTGUN) {
				conditionMet = false;
			}
			break;
		case 35:
			if(Game.currentPhase != GamePhase.COMBAT || Game.combatPhase != CombatPhase.REACTION) {
				conditionMet = false;
			}
			break;
		case 38:
			if(!Division.activeDivision.lane.hiveLane[0] || Division.activeDivision.lane.hiveLane[0].id != CardID.GATHERER) {
				conditionMet = false;
			}
			break;
		case 45:
			Card c5 = Division.activeDivision.lane.nortecSlots[0][0];
			if(!c5 || c5.id != CardID.MILITIA) {
				conditionMet = false;
			}
			Card c51 = Division.activeDivision.lane.nortecSlots[1][0];
			if(!c51 || c51.id != CardID.MILITIA) {
				conditionMet = false;
			}
			break;
		case 47:
			bool foundArmor = false;
			// Searches every card in the AI's first slot for the armor.
			foreach(Card xenoCard in weaponsAI.lane.nortecSlots[0]) {
				if(xenoCard && xenoCard.id == CardID.TSP_LIFEGUARD_ARMOR) {
					foundArmor = true;
				}
			}
			conditionMet = foundArmor;
			break;
		case 48:
			conditionMet = Game.currentPhase == GamePhase.COMBAT && Game.combatPhase == CombatPhase.REACTION;
			break;
		}
		return conditionMet;
	}

	void InitializeTutorial() {
		gameController = GameController.instance;
		inGameUI = gameController.inGameUI;
		//Grab all the cards on the board and disable them
		CardView[] views = FindObjectsOfType<CardView>();
		foreach(CardView v in views) {
			v.interactable = false;
            v.enabled = false;
		}

		//Clear the deck
		while(Division.activeDivision.deck.TopCard){
			Card topCard = Division.activeDivision.deck.TopCard;
			Division.activeDivision.deck.RemoveCard(topCard);
			topCard.RemoveFromGame();
		}

		//Soldiers
		GameObject soldierObj;
		Card card;
		// Builds a fixed 12-card deck: 2 militia, 2 med packs, 2 plus 4 Xenosathem and 2 more
		// militia; the four Xenosathem in the fourth loop keep their default wave.
		for(int i = 0; i < 2; ++i) {
			soldierObj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.MILITIA), Vector3.zero, Quaternion.identity, 0, null);
			card = soldierObj.GetComponent<Card>();
			card.wave = 1;
			Division.activeDivision.deck.AddCard(card);
		}
		for(int i = 0; i < 2; ++i) {
			soldierObj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.MED_PACK), Vector3.zero, Quaternion.identity, 0, null);
			card = soldierObj.GetComponent<Card>();
			card.wave = 1;
			Division.activeDivision.deck.AddCard(card);
		}
		for(int i = 0; i < 2; ++i) {
			soldierObj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.XENOSATHEM), Vector3.zero, Quaternion.identity, 0, null);
			card = soldierObj.GetComponent<Card>();
			card.wave = 1;
			Division.activeDivision.deck.AddCard(card);
		}
		for(int i = 0; i < 4; ++i) {
			soldierObj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.XENOSATHEM), Vector3.zero, Quaternion.identity, 0, null);
			card = soldierObj.GetComponent<Card>();
			Division.activeDivision.deck.AddCard(card);
		}
		for(int i = 0; i < 2; ++i) {
			soldierObj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.MILITIA), Vector3.zero, Quaternion.identity, 0, null);
			card = soldierObj.GetComponent<Card>();
			card.wave = 1;
			Division.activeDivision.deck.AddCard(card);
		}

		//Specific hive cards
		for(int i = 0; i < 1; ++i) {
			// Seeds hive deck 0 with one Swarmer, one Overseer, one Smoker and two Gatherers; step
			// 38 checks for a Gatherer in the hive lane.
			Game.hiveDecks[0].AddCardID(CardID.SWARMER);
		}
		for(int i = 0; i < 1; ++i) {
			Game.hiveDecks[0].AddCardID(CardID.OVERSEER);
		}
		for(int i = 0; i < 1; ++i) {
			Game.hiveDecks[0].AddCardID(CardID.SMOKER);
		}
		for(int i = 0; i < 2; ++i) {
			Game.hiveDecks[0].AddCardID(CardID.GATHERER);
		}
	}

	void SetupNewDivision() {
        // Support AI gets a pre-selected deck
		object[] data = { 1 };
		// Creates the weapons-research division as a Photon scene object, then reruns ordering,
		// board and panel setup after it is added.
		Division aiDivision = PhotonNetwork.InstantiateSceneObject(
				"Cards/Divisions/" + CardID.WEAPONS_RESEARCH.ToString(), Vector3.zero, Quaternion.identity, 0, data).GetComponent<Division>();
		weaponsAI = aiDivision;
		weaponsAI.SetupGame(true);
		GameController.instance.OrderDivisions();
		GameController.instance.SetupBoard();
		inGameUI.InitDivisionPanels();
		TutorialGame.OrderDivisionsForCombat(1);

		Card card = null;
		//Clear the deck
		while(weaponsAI.deck.TopCard){
			Card topCard = weaponsAI.deck.TopCard;
			weaponsAI.deck.RemoveCard(topCard);
			topCard.RemoveFromGame();
		}

		GameObject obj;
		for(int i = 0; i < 2; ++i) {
			obj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.XENOSATHEM), Vector3.zero, Quaternion.identity, 0, null);
			card = obj.GetComponent<Card>();
			weaponsAI.deck.AddCard(card);
		}
		for(int i = 0; i < 2; ++i) {
			obj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.MILITIA), Vector3.zero, Quaternion.identity, 0, null);
			card = obj.GetComponent<Card>();
			card.wave = 1;
			weaponsAI.deck.AddCard(card);
		}
		for(int i = 0; i < 2; ++i) {
			obj = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE), Vector3.zero, Quaternion.identity, 0, null);
			card = obj.GetComponent<Card>();
			card.wave = 1;
			weaponsAI.deck.AddCard(card);
		}
		weaponsAI.DrawTo6();
	}
}
