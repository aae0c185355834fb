/*
 * Drives the in-game HUD. Awake caches the game singletons, hides the optional panel, options menu
 * and card buttons, orders the button row, and subscribes to card-zoom and phase notifications.
 * FixedUpdate rebuilds the labels and button states from static game state on every physics step,
 * switching between target help, optional-resolution and combat modes. In combat a coroutine fills
 * the fight slider over three seconds and then sets Player.Ready, unless a click, a targeting
 * ability, an optional resolution or triggered abilities pause it. The public methods serve button
 * clicks for card actions, zoom cycling, optional answers, chat and division panels.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class InGameUI : MonoBehaviour, IEventListener {

	/// <summary>
	/// Seconds the combat timer takes to fill the fight slider before it marks the player ready.
	/// </summary>
	const float PHASE_WAIT_TIME = 3f;
	/// <summary>
	/// Canvas plane distances used by SendToBack and BringToFront; the smaller one puts the canvas
	/// nearer the camera.
	/// </summary>
	const float farPlaneDistance = 75f;
	const float closePlaneDistance = 50f;

	/// <summary>
	/// Assigned in Awake, so the most recently awakened instance is the one returned.
	/// </summary>
	public static InGameUI instance;

	public Canvas canvas;
	
	public InGameOptions optionsMenu;
	public Image overlay;
	public Image overlay2;
	public ChatPanel chatPanel;
	public Text waveLabel;
	public Text roundLabel;
	public Text phaseLabel;
	public Text baseHPLabel;
	public Text doneButtonText;
	public Text viewButtonText;
	public Slider fightSlider;
	public Text handLabel;
	public Text deckLabel;
	public Text trashLabel;
	public Text playerNameLabel;
	
	public Image targetHelpPanel;
	public GameObject optionalPanel;
	public Text[] answerTexts;
	public Text numeric;
	/// <summary>
	/// Copied from the pending optional resolution in OptionalResolution, then read by
	/// DidClickOptionalButton to decide what an answer index means.
	/// </summary>
	private bool numericResolution;
	public Text[] numericAnswerTexts;
	
	public Text targetHelpText;
	
	public Image chatIcon;
	
	public Button doneButton;
	public Button viewButton;
	public Button cycleViewButton;
	public Button undoButton;
	
	public GameObject nextButton;
	public GameObject prevButton;
	
	public AudioClip chatSound;

	public Image activeDivisionIcon;
	
	Button activeDivisionButton;

	public DivisionPanel[] divisionPanels;
	public CanvasGroup divisionPanelsCanvasGroup;
	
	public GameObject actionButton;
	public Text actionButtonText;
	
	Game game;
	GameController gameController;
	
	public Color greenColor = new Color(0f,1f,0f,0.7f);
	public Color redColor = new Color(1f,0,0,0.7f);
	/// <summary>
	/// Holds the inspector normal color, captured before Awake forces normalColor to white; the
	/// pulse and its reset both start from it.
	/// </summary>
	Color originalDoneColor;
	/// <summary>
	/// Pulse target, switched by FixedUpdate between redColor for CANCEL and greenColor for CONFIRM
	/// or DONE.
	/// </summary>
	Color pulseColor = new Color(0f,1f,0,1f);
	
	/// <summary>
	/// Debounce flag for DidClickDone, cleared later by the queued delayed action.
	/// </summary>
	bool clickedDone = false;
	
	/// <summary>
	/// Set by the chat input's onEndEdit so that the next Return press consumes it instead of
	/// refocusing the field.
	/// </summary>
	bool endedChatInput = false;
	
	/// <summary>
	/// Running PhaseTimer coroutine, or null when none is running; CombatUpdate starts a new timer
	/// only while this is null.
	/// </summary>
	Coroutine phaseTimer;
	/// <summary>
	/// While true, CombatUpdate shows DONE or FIGHT! instead of starting a timer; it is cleared on
	/// each phase or combat-phase start.
	/// </summary>
	bool paused = false;
	
	/// <summary>
	/// Kept so the pulse can be stopped, and so PulseButton never starts a second one.
	/// </summary>
	IEnumerator doneButtonPulse;
	
	void Awake() {
		instance = this;
		game = Game.instance;
		gameController = GameController.instance;
		
		InitDivisionPanels();
		
		if (chatPanel) {
			chatPanel.OnNewMessage += OnNewMessage;
		}
		optionalPanel.SetActive(false);
		canvas.enabled = false;
		optionsMenu.gameObject.SetActive(false);
		actionButton.SetActive(false);
		nextButton.SetActive(false);
		prevButton.SetActive(false);
		
		// The button's tint multiplies the image color by colors.normalColor, so normalColor is
		// set to white to let the pulse colors show unchanged.
		originalDoneColor = doneButton.colors.normalColor;
		
		ColorBlock cb = doneButton.colors;
		cb.normalColor = Color.white;
		doneButton.colors = cb;
		
		fightSlider.gameObject.SetActive(false);
		
		if (activeDivisionIcon) {
			activeDivisionButton = activeDivisionIcon.GetComponent<Button>();
		}
		
		if (undoButton) {
		//set sibling indices so the undo button is to the left and the view button is to the right of the done button
			undoButton.transform.SetSiblingIndex(0);
			viewButton.transform.SetSiblingIndex(1);
			if (cycleViewButton) {
				cycleViewButton.transform.SetSiblingIndex(2);
			}
			fightSlider.transform.SetSiblingIndex(3);
			doneButton.transform.SetSiblingIndex(4);
		}
		
		NotificationCenter.AddListener(this, Notification.CARD_ZOOMED);
		NotificationCenter.AddListener(this, Notification.PHASE_STARTED);
		NotificationCenter.AddListener(this, Notification.COMBAT_PHASE_STARTED);
		

		if (chatPanel) {//Detect if chat was sent with no message
			chatPanel.chatInput.onEndEdit.AddListener( (s)=>{
				endedChatInput = true;
			} );
		}
	}
	
	void Update() {
		// While not ready, a left click anywhere pauses a running combat countdown.
		if (Input.GetMouseButtonUp(0) && !Player.Ready) {
			PausePhaseTimer();
		}
		if (!chatOpen) {
			// Space acts as the done button, but only while chat is closed and the player is not
			// ready.
			if (Input.GetKeyUp(KeyCode.Space) && !Player.Ready) {
				
				DidClickDone();
			}
		}
		// Return opens chat and focuses the input, unless onEndEdit has fired since the last
		// Return; in that case the flag is only consumed.
		if (Input.GetKeyDown(KeyCode.Return)) {
			if (!chatOpen) {
				chatPanel.GetComponent<Animation>().Play("GameChatPanelEnter");
				chatOpen = true;
			}
			if (!endedChatInput) {
				chatPanel.chatInput.Select();
				chatPanel.chatInput.ActivateInputField();
			}
			endedChatInput = false;
		}
		// Escape closes, in order of priority, the chat, then the options menu; if neither is open
		// it opens the options menu.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (chatOpen) {
				chatPanel.GetComponent<Animation>().Play("GameChatPanelExit");
				chatOpen = false;
			}else if (optionsMenu.gameObject.activeInHierarchy) {
				optionsMenu.Close();
			}else {
				OnMenuClick();
			}
		}
	}

	void FixedUpdate() {
		waveLabel.text = "Wave " + Game.wave + "/3";
		roundLabel.text = "Round " + Game.round + "/9";
		baseHPLabel.text = Game.baseHP.ToString();
		
		phaseLabel.text = game.PhaseName.ToUpper();
		
		// Outside the tutorial, the acquire and draw phases append the active division's
		// Xenosathem value and show the view button.
		if ((Game.currentPhase == GamePhase.ACQUIRE || Game.currentPhase == GamePhase.DRAW) && Game.gameStartMode != GameStartMode.TUTORIAL) {
			phaseLabel.text += "\nXenosathem: "+Division.activeDivision.Xenosathem;
			viewButton.gameObject.SetActive(true);
		}else if (Game.currentPhase == GamePhase.WRAP_UP) {
			viewButton.gameObject.SetActive(true);
		}else {
			viewButton.gameObject.SetActive(false);
		}
		
		if (cycleViewButton) {
			cycleViewButton.gameObject.SetActive(!GameController.browsingMode && Options.staticCameraMode.Value);
		}
		
		if (Options.staticCameraMode.Value) {
			activeDivisionIcon.gameObject.SetActive(true);
			activeDivisionIcon.sprite = Division.activeDivision.smallArt;
		}
		
		if (undoButton) {
			if ((Game.currentPhase == GamePhase.ACQUIRE || Game.currentPhase == GamePhase.DEPLOY)) {
				undoButton.gameObject.SetActive(true);
				undoButton.interactable = gameController.CanUndo;
			}else {
				undoButton.gameObject.SetActive(false);
			}
		}
		
		if (Game.currentPhase == GamePhase.COMBAT) {
			phaseLabel.text += "\n"+game.CurrentDivision.title.ToUpper()+" - "+game.CombatPhaseName.ToUpper();
		}
		
		if (Game.soloPlay) {
			playerNameLabel.text = Division.activeDivision.title.ToString();
		}else {
			playerNameLabel.text = gameController.activeDivision.controller.name;
		}
		
		handLabel.text = gameController.activeDivision.hand.Count.ToString();
		deckLabel.text = gameController.activeDivision.deck.Count.ToString();
		trashLabel.text = gameController.activeDivision.deck.trash.Count.ToString();

		// While an optional resolution is pending it owns the panel, and the target help, done
		// button and browsing handling below are skipped.
		if (GameController.optionalResolution) {
			OptionalResolution();
			return;
		}

		Ability abilityWaitingForTarget = GameController.targetingAbility; 
		
		if (abilityWaitingForTarget) {
			targetHelpPanel.gameObject.SetActive(true);
			targetHelpText.text = abilityWaitingForTarget.targettingText;
			
			// Mandatory targeting hides the done button. Otherwise it reads a red CANCEL when
			// targets are not optional and a green CONFIRM when they are.
			if (abilityWaitingForTarget.mandatory) {
				doneButton.gameObject.SetActive(false);
			}else {
				doneButton.gameObject.SetActive(!doneButtonHidden);
			}
			if (!abilityWaitingForTarget.optionalTargets) {
				pulseColor = redColor;
				doneButtonText.text = "CANCEL";
			}else {
				pulseColor = greenColor;
				doneButtonText.text = "CONFIRM";
			}
		}else {
			targetHelpPanel.gameObject.SetActive(false);
			doneButton.gameObject.SetActive(!doneButtonHidden);
			
			// Once the player is ready (except at game over), done becomes a non-pulsing CANCEL.
			// Otherwise it pulses green, and in combat CombatUpdate chooses its label.
			if (Player.Ready && Game.currentPhase != GamePhase.GAME_OVER) {
				doneButtonText.text = "CANCEL";
				PulseButton(false);
			}else {
				
				pulseColor = greenColor;
				PulseButton(true);
			
				if (Game.currentPhase == GamePhase.COMBAT) {
					CombatUpdate();
				}else {
					doneButtonText.text = "DONE";
				}
			}
		}
		
		
			
		// A done button made non-interactable through EnableControls stops pulsing and shows the
		// disabled color.
		if (!doneButton.interactable && doneButtonPulse != null) {
			StopCoroutine(doneButtonPulse);
			doneButtonPulse = null;
			doneButton.image.color = doneButton.colors.disabledColor;
		}
		
		// Browsing mode overrides the earlier choices: the view button turns into CLOSE, and done
		// and undo are hidden.
		if (GameController.browsingMode) {
			viewButtonText.text = "CLOSE";
			viewButton.gameObject.SetActive(true);
			doneButton.gameObject.SetActive(false);
			if (undoButton) {
				undoButton.gameObject.SetActive(false);
			}
		}else {
			viewButtonText.text = "SWITCH VIEWS";
			doneButton.gameObject.SetActive(!doneButtonHidden);
		}
	}
	
	/// <summary>
	/// With auto-skip off, each call stops the timer and marks it paused, so the player advances by
	/// hand. The label reads FIGHT! only in the reaction step, outside the tutorial, with more than
	/// one card in combat and the current division controlled by this player. Unpaused, a countdown
	/// starts once per step, except for advancement and wrap-up and for a reveal whose enemy has no
	/// reveal effect or had it canceled.
	/// </summary>
	void CombatUpdate() {
		
		if (!Options.autoSkipCombat.Value) {
			PausePhaseTimer();
			fightSlider.gameObject.SetActive(false);
			paused = true;
		}
		if (paused) {
			if (Game.gameStartMode != GameStartMode.TUTORIAL && Game.combatPhase == CombatPhase.REACTION 
				&& Game.CardsInCombat.Count > 1 && Game.instance.CurrentDivision.controller && Game.instance.CurrentDivision.controller.IsMe) {
				doneButtonText.text = "FIGHT!";
			}else {
				doneButtonText.text = "DONE";
			}
		}else {
		
			if (Game.combatPhase == CombatPhase.REVEAL && Game.revealedEnemy) {
				if (!Game.revealedEnemy.HasRevealFX || Game.revealedEnemy.revealCanceled) {
					return;	
				}
			}
			
			
			if (Game.combatPhase == CombatPhase.ADVANCEMENT || Game.combatPhase == CombatPhase.WRAP_UP) {
				return;
			}
			
			// A null phaseTimer means no countdown is running yet; the label becomes PAUSE because
			// a done click during the countdown pauses it.
			if (phaseTimer == null) {
				doneButtonText.text = "PAUSE";
				phaseTimer = StartCoroutine(PhaseTimer());
			}
		}
	}
	
	/// <summary>
	/// Advances the slider each frame, reaching 0.5 after 1.5 s. After every frame, a targeting
	/// ability, an optional resolution or queued triggered abilities end it early: it marks paused
	/// and hides the slider, so Player.Ready is never set.
	/// </summary>
	IEnumerator PhaseTimer() {
		float time = 0;
		fightSlider.value = 0;
		fightSlider.gameObject.SetActive(true);
		while (time < PHASE_WAIT_TIME) {
			time += Time.deltaTime;
			fightSlider.value = time/PHASE_WAIT_TIME;
			yield return null;
			if (GameController.targetingAbility || GameController.optionalResolution || GameController.triggeredAbilities.Count > 0) {
				paused = true;
				phaseTimer = null;
				fightSlider.gameObject.SetActive(false);
				yield break;
			}
		}
		fightSlider.value = 1;
		Player.Ready = true;
	}
	
	/// <summary>
	/// Returns true only when it stopped a running, unpaused countdown, which also clears
	/// Player.Ready. DidClickDone relies on this so that a click during a countdown only pauses it.
	/// </summary>
	public bool PausePhaseTimer() {
		if (!paused && phaseTimer != null) {
			paused = true;
			StopCoroutine(phaseTimer);
			phaseTimer = null;
			Player.Ready = false;
			return true;
		}
		return false;
	}
	
	public void DidClickDone() {
		
		// Repeat clicks are ignored until the action queued with 5 clears clickedDone.
		if (clickedDone) {
			return;
		}
		
		clickedDone = true;
		
		XenoShyftApp.instance.QueueDelayedAction(()=>{clickedDone = false;}, 5);
		
		if (PausePhaseTimer()) {
			return;
		}else {
			gameController.OnDoneButtonPressed();
		}
	}
	
	/// <summary>
	/// At most one pulse coroutine runs at a time; stopping the pulse restores the original color.
	/// </summary>
	void PulseButton(bool pulse) {
		if (pulse) {
			if (doneButtonPulse != null) {
				return;	
			}
			doneButtonPulse = DoneButtonPulse();
			StartCoroutine(doneButtonPulse);
		}else {
			if (doneButtonPulse != null) {
				StopCoroutine(doneButtonPulse);
			}
			doneButtonPulse = null;
			doneButton.image.color = originalDoneColor;
		}
	}
	
	IEnumerator DoneButtonPulse() {
		while (true) {
			// The sine term makes t equal 1 whenever the sine crosses zero, so the full pulse
			// color returns every π/1.5 ≈ 2.1 s of real time, whatever the time scale.
			float t = 1-Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup*1.5f));
			doneButton.image.color = Color.Lerp(originalDoneColor, pulseColor, t);
			yield return null;
		}
	}
	
	/// <summary>
	/// First hides all three buttons, then shows them again only when the player is not ready and a
	/// card is fully zoomed. Next and prev appear for market cards and for cards in other non-deck
	/// containers that hold more than one card. In the acquire phase the first matching action
	/// wins: PLAY CARD for a playable resource, then ACQUIRE CARD for a playable market card, then
	/// USE ABILITY.
	/// </summary>
	void CardZoomed() {
		actionButton.SetActive(false);
		nextButton.SetActive(false);
		prevButton.SetActive(false);
		
		if (Player.Ready) {
			return;
		}
		
		CardView c = GameController.fullyZoomedCard;
		if (c) {
			Card card = c.Card;
			
			// Division and hive cards, and cards with no container, never get next and prev
			// buttons.
			if (card.type != CardType.DIVISION && card.type != CardType.HIVE && card.container) {
				if (card.container.type == ContainerType.MARKET || (card.container.type != ContainerType.DECK && card.container.Count > 1)) {
					nextButton.SetActive(true);
					prevButton.SetActive(true);
				}
			}
			

			if (Game.currentPhase == GamePhase.ACQUIRE) {
				if (card.type == CardType.RESOURCE && card.CanPlay) {
					actionButtonText.text = "PLAY CARD";
					actionButton.SetActive(true);
					return;
				}else if(card.CanPlay && card.container.type == ContainerType.MARKET) {
					actionButtonText.text = "ACQUIRE CARD";
					actionButton.SetActive(true);
					return;
				}else if (card.activeAbility && card.activeAbility.CanBePlayed) {
					actionButtonText.text = "USE ABILITY";
					actionButton.SetActive(true);
					return;
				}
			}else {
				switch (card.type) {
					case CardType.ITEM:
					ItemCard item = card as ItemCard;
					if (!item.IsEquipment && item.CanPlay) {
						actionButtonText.text = "PLAY CARD";
						actionButton.SetActive(true);
						return;
					} else if (item.IsEquipment && item.activeAbility && item.activeAbility.CanBePlayed){
						actionButtonText.text = "USE ABILITY";
						actionButton.SetActive(true);
					}
					break;
					case CardType.TROOP:
					if (card.activeAbility && card.activeAbility.CanBePlayed) {
						actionButtonText.text = "USE ABILITY";
						actionButton.SetActive(true);
					}
					break;
					case CardType.RESOURCE:
					if (card.CanPlay) {
						actionButtonText.text = "PLAY CARD";
						actionButton.SetActive(true);
						return;
					}
					break;
				}
			}
		}
	}
	
	#region IEventListener implementation
	/// <summary>
	/// A phase start stops any countdown and clears paused, so the next combat step can start a
	/// fresh one. The slider stays visible when the new phase is combat.
	/// </summary>
	public void Notify (Notification n, object data) {

		if (n == Notification.CARD_ZOOMED) {
			CardZoomed();
		}else if (n == Notification.COMBAT_PHASE_STARTED || n == Notification.PHASE_STARTED) {
			if (phaseTimer != null) {
				StopCoroutine(phaseTimer);
			}
			phaseTimer = null;
			paused = false;
			if (Game.currentPhase != GamePhase.COMBAT) {
				fightSlider.gameObject.SetActive(false);
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Unzooms first, then acquires a playable market card or plays a playable resource in the
	/// acquire phase; otherwise it starts the card's playable active ability.
	/// </summary>
	public void DidClickActionButton() {
		CardView c = GameController.fullyZoomedCard;
		
		if (!c) {
			return;
		}
		
		Card card = c.Card;
		
		GameController.FullZoom(null, true);
		
		if (Game.currentPhase == GamePhase.ACQUIRE) {
			if (card.CanPlay && card.container.type == ContainerType.MARKET) {
				gameController.AcquireCardRequest(card);
				return;
			} else if (card.type == CardType.RESOURCE && card.CanPlay) {
				card.Play();
				return;
			}
		}
		
		if (card.activeAbility && card.activeAbility.CanBePlayed) {
			gameController.StartAbility(card);
		}
	}
	
	/// <summary>
	/// For a market card, jumps to the top card of the next dashboard deck of the same kind. Item
	/// decks wrap from the last index to 0. Troop decks stay at index 3 or above: with 6 troop
	/// decks, index 5 becomes 6, which equals Count, so it wraps to 3. Other non-deck containers
	/// step to the next card and wrap to 0, and deck cards do nothing.
	/// </summary>
	public void DidClickNext() {
		CardView c = GameController.fullyZoomedCard;
		if (c) {
			Card card = c.Card;
			if (card.container.type == ContainerType.MARKET) {
				DashboardDeck deck = card.container as DashboardDeck;
				int index = -1;
				if (card.type == CardType.ITEM) {
					index = Game.itemDecks.IndexOf(deck);
					index ++;
					if (index == Game.itemDecks.Count) {
						index = 0;//cycle back around
					}
					deck = Game.itemDecks[index];
				}else {
					index = Game.troopDecks.IndexOf(deck);
					index ++;
					if (index == Game.troopDecks.Count) {
						index = 3;
					}
					if (index < 3) {
						index = 3;
					}
					deck = Game.troopDecks[index];
				}
				if (deck.TopCard) {
					GameController.FullZoom(deck.TopCard.view);
				}
			}else if (card.container.type != ContainerType.DECK) {
				int index = card.container.IndexOf(card);
				index ++;
				if (index == card.container.Count) {
					index = 0;
				}
				GameController.FullZoom(card.container[index].view);
			}
		}
	}
	
	/// <summary>
	/// Mirrors DidClickNext. A troop index that falls below 3 wraps to the last deck, so 3 goes to
	/// 2 and then to Count-1; item decks wrap from 0 to the last index.
	/// </summary>
	public void DidClickPrev() {
		CardView c = GameController.fullyZoomedCard;
		if (c) {
			Card card = c.Card;
			
			if (card.container.type == ContainerType.MARKET) {
				DashboardDeck deck = card.container as DashboardDeck;
				int index = -1;
				if (card.type == CardType.ITEM) {
					index = Game.itemDecks.IndexOf(deck);
					index --;
					if (index < 0) {
						index = Game.itemDecks.Count-1;//cycle around
					}
					deck = Game.itemDecks[index];
				}else {
					index = Game.troopDecks.IndexOf(deck);
					index --;
					if (index < 3) {//cycle around
						index = Game.troopDecks.Count-1;
					}
					deck = Game.troopDecks[index];
				}
				if (deck.TopCard) {
					GameController.FullZoom(deck.TopCard.view);
				}
			}else if (card.container.type != ContainerType.DECK) {
				int index = card.container.IndexOf(card);
				index --;
				if (index < 0) {
					index = card.container.Count -1;
				}
				GameController.FullZoom(card.container[index].view);
			}
		}
	}
	
	/// <summary>
	/// True while the optional panel is up, so that BringToFront runs only on the first update of a
	/// resolution.
	/// </summary>
	bool optionalMode = false;
	
	/// <summary>
	/// Current numeric answer, kept across updates and passed through UpdateNumericResolution
	/// before each display.
	/// </summary>
	int optionalNumber = 1;
	
	/// <summary>
	/// Runs on every FixedUpdate while a resolution is pending, so visibility and labels are
	/// reapplied on each step. Plain answers fill answerTexts in order; when none are given, the
	/// first two read NO and YES.
	/// </summary>
	void OptionalResolution() {
		if (!optionalMode) {
			BringToFront();
		}
		
		optionalMode = true;
		doneButton.gameObject.SetActive(false);
		targetHelpPanel.gameObject.SetActive(true);
		targetHelpText.text = GameController.optionalResolution.resolutionQuestion;
		
		optionalPanel.SetActive(true);
		numericResolution = GameController.optionalResolution.numericResolution;
		
		foreach (Text a in answerTexts) {
			a.transform.parent.gameObject.SetActive(!numericResolution);
		}
		foreach (Text a in numericAnswerTexts) {
			a.transform.parent.gameObject.SetActive(numericResolution);
		}
		if (numeric) {
			numeric.gameObject.SetActive(numericResolution);
		}
		
		if (!numericResolution) {
			string[] answers = GameController.optionalResolution.resolutionAnswers;
			for (int i = 0; answers != null && i < answers.Length; i++) {
				answerTexts[i].text = answers[i];
			}
			if (answers == null || answers.Length == 0) {
				answerTexts[0].text = "NO";
				answerTexts[1].text = "YES";
			}
		}else {
			optionalNumber = GameController.optionalResolution.UpdateNumericResolution(optionalNumber);
			numeric.text = optionalNumber.ToString();
		}
	}
	
	public void DidClickOptionalButton(string answer) {
		// int.Parse throws if the button's string is not an integer.
		int optionalResolution = int.Parse(answer);
		// A plain answer passes its index straight to GameController and closes the panel. A
		// numeric answer treats 2 as confirm, 0 as decrease and any other value as increase.
		if (!numericResolution) {
			doneButton.gameObject.SetActive(true);
			optionalPanel.SetActive(false);
			
			GameController.OptionalResolution(optionalResolution);
			
			optionalMode = false;
			
			SendToBack();
		}else {
			if (optionalResolution == 2 ) {//Confirm
				doneButton.gameObject.SetActive(true);
				optionalPanel.SetActive(false);
				GameController.OptionalResolution(optionalNumber);
			
				optionalMode = false;
				
				SendToBack();
				return;
			}else if (optionalResolution == 0) {//less
				optionalNumber --;
			}else {//more
				optionalNumber ++;
			}
			
			optionalNumber = GameController.optionalResolution.UpdateNumericResolution(optionalNumber);
			
			
			numeric.text = optionalNumber.ToString();
		}
	}
	
	/// <summary>
	/// Panel i shows relativeOrderDivisions[i+1], skipping entry 0. With 3 divisions, panels 0 and
	/// 1 are filled and every panel from index 2 on is hidden.
	/// </summary>
	public void InitDivisionPanels() {
		activeDivisionIcon.sprite = Division.activeDivision.smallArt;
		int i = 0;
		for (i = 0; i < gameController.relativeOrderDivisions.Count - 1; i ++) {
			divisionPanels[i].Division = gameController.relativeOrderDivisions[i+1];
		}
		
		for (int j = i; j < divisionPanels.Length; j ++) {
			divisionPanels[j].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Uses the same offset as InitDivisionPanels; turning lane mode on hides the panels of the
	/// other divisions.
	/// </summary>
	public void LaneMode(bool on) {
		for (int i = 1; i < gameController.relativeOrderDivisions.Count; i ++) {
			divisionPanels[i-1].gameObject.SetActive(!on);
		}
	}
	
	public void ShowOverlay(bool show) {
		overlay.gameObject.SetActive(show);
	}
	public void ShowDivisionOverlay(bool show) {
		overlay2.gameObject.SetActive(show);
	}
	
	public void EnableControls(bool enable) {
		doneButton.interactable = enable;
	}
	
	/// <summary>
	/// The icon pulses only while chat is closed, and the sound plays only for messages that have a
	/// sender.
	/// </summary>
	void OnNewMessage(ChatPanel panel, ChatMessage cm) {
		if (!chatOpen) {
			StartCoroutine("PulseChatButton");
		}
		if (cm.sender) {
			SoundManager.Play(chatSound);
		}
	}
	
	/// <summary>
	/// Used for the options menu and optional resolutions, which need the HUD at the closer plane
	/// distance.
	/// </summary>
	public void BringToFront() {
		gameObject.SetActive(false);
		canvas.planeDistance = closePlaneDistance;
		gameObject.SetActive(true);
	}
	public void SendToBack() {
		gameObject.SetActive(false);
		canvas.planeDistance = farPlaneDistance;
		gameObject.SetActive(true);
	}
	
	public void OnMenuClick() {
		gameController.enabled = false;
		gameController.ControlEnabled(false);
		BringToFront();
		optionsMenu.gameObject.SetActive(true);
	}
	
	public void CloseOptions() {
		gameController.enabled = true;
		SendToBack();
	}
	
	/// <summary>
	/// Set by ShowDoneButton. FixedUpdate checks it every time it re-shows the done button, so a
	/// hide lasts across updates.
	/// </summary>
	protected bool doneButtonHidden;
	
	public void ShowDoneButton(bool show) {
		doneButtonHidden = !show;
		doneButton.gameObject.SetActive(show);
	}
	
	bool chatOpen;
	
	/// <summary>
	/// Stops the icon pulse and resets the icon to white, then toggles the same chatOpen state that
	/// Return and Escape use in Update.
	/// </summary>
	public void OnChatClick() {
		StopCoroutine("PulseChatButton");
		chatIcon.color = Color.white;
		
		chatOpen = !chatOpen;
		if (chatOpen) {
			chatPanel.GetComponent<Animation>().Play("GameChatPanelEnter");
		}else {
			chatPanel.GetComponent<Animation>().Play("GameChatPanelExit");
		}
	}
	
	
	IEnumerator PulseChatButton() {
		Color targetColor = new Color(0.8980392f, 0.7607843f, 0);
		// The pulse starts from the icon's color at that moment, which OnChatClick resets to
		// white.
		Color originalColor = chatIcon.color;
		while (true) {
			float t = 1-Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup*.7f));
			chatIcon.color = Color.Lerp(originalColor, targetColor, t);
			yield return null;
		}
	}
	
	/// <summary>
	/// Toggles the zoom: zooms the active division's card when nothing is zoomed, and otherwise
	/// unzooms.
	/// </summary>
	public void OnActiveDivisionClick() {
		if (!GameController.fullyZoomedCard) {
			GameController.FullZoom(Division.activeDivision.view);
		}else {
			GameController.FullZoom(null);
		}
	}
	
	IEnumerator enableDivisionPanelCo;

	/// <summary>
	/// Stops any fade in progress before starting a new one, so two fades never write alpha at
	/// once.
	/// </summary>
	public void EnableDivisionPanel(bool enable, float length = 0.3f) {

		if (enableDivisionPanelCo != null) {
			StopCoroutine(enableDivisionPanelCo);
		}

		enableDivisionPanelCo = EnableDivisionPanelCoroutine(enable, length);
		StartCoroutine(enableDivisionPanelCo);
	}

	/// <summary>
	/// Disabling blocks interaction at once, while enabling allows it only when the fade ends. The
	/// fade starts from the current alpha; fading in from 0 over 0.3 s gives 0.5 at 0.15 s, and
	/// Lerp clamps so the last frame lands on the target.
	/// </summary>
	IEnumerator EnableDivisionPanelCoroutine(bool enable, float length) {
		
		if (!enable) {
			divisionPanelsCanvasGroup.interactable = false;
			if (activeDivisionButton) {
				activeDivisionButton.interactable = false;
			}
		}
		
		float time = 0f;
		float start = divisionPanelsCanvasGroup.alpha;
		float target = enable ? 1 : 0;
		while (time <= length) {
			yield return null;
			time += Time.deltaTime;
			float alpha = Mathf.Lerp(start, target, time / length);
			divisionPanelsCanvasGroup.alpha = alpha;
		}

		

		divisionPanelsCanvasGroup.interactable = enable;

		if (activeDivisionButton) {
			activeDivisionButton.interactable = enable;
		}

		enableDivisionPanelCo = null;
	}
}
