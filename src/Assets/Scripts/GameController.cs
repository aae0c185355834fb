/*
 * Runs the client side of a match. It turns mouse and touch input into card zooming, dragging,
 * double taps and ability targeting, and it lays out lanes, hands and division markers on the
 * board. Update runs every frame and sends input through a fixed order: queued triggered
 * abilities, then control gating, UI hits, full zoom, targeting, the combat view, and finally
 * press, hold and release handling. Each acquisition or deployment the player starts is kept in
 * pendingCards until a CARD_ACQUIRED, CARD_PLAYED or cancel notification moves it to an undo stack
 * or drops it. Awake sets the static instance and resets the static zoom, browsing and ability
 * state, which the static helpers then use.
 */
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour, IEventListener
{
    /// <summary>
    /// Pairs a card with the container it came from, so an undo can put it back there. Because it
    /// is a struct, a list's indexer returns a copy, so ReplaceUndoStack stores a new value rather
    /// than editing the entry in place.
    /// </summary>
    [System.Serializable]
    public struct UndoData
    {
        public Card card;
        public CardContainer originalContainer;
        public UndoData(Card c, CardContainer cont)
        {
            card = c;
            originalContainer = cont;
        }
    }
    /// <summary>
    /// Seconds a press must be held before the card under it zooms. RotateDivisions also uses it as
    /// the fade time for the division panels.
    /// </summary>
    const float zoomTime = 0.2f;
    /// <summary>
    /// Longest gap, in seconds, between two releases on the same card that still counts as a double
    /// tap.
    /// </summary>
    const float doubleClickTime = 0.5f;
    /// <summary>
    /// Squared before it is compared with the squared pointer movement, so a drag starts after more
    /// than 30 pixels of travel (900 squared).
    /// </summary>
    const float dragSqrMag = 30f;
    /// <summary>
    /// Half-width, in degrees, of the direction cone a drag must follow inside a browsing
    /// container.
    /// </summary>
    const float dragThreshold = 60f;


    public GameCamera gameCamera;
    public InGameUI inGameUI;
    public ContainerBrowserView browsingView;
    public Transform waveDashboardHolder;
    public Transform itemDashboardHolder;
    /// <summary>
    /// The holder arrays are indexed by seat relative to the local player, so index d matches
    /// relativeOrderDivisions[d] or the rotated game.divisions list.
    /// </summary>
    public Transform[] divisionHolders;
    public Transform[] laneHolders;
    public Transform[] combatLaneHolders;
    public Transform[] handHolders;

    public LayerMask cardLayerMask;
    public LayerMask dragLayerMask;
    public LayerMask containerLayerMask;
    public LayerMask zoomedLayerMask;

    public AudioClip acquireAudio;
    public AudioClip deployAudio;
    public AudioClip combatAudio;
    public AudioClip newWaveAudio;

    /// <summary>
    /// Static handle that the static helpers (FullZoom, CombatView, ShowHand, Quit) use to reach
    /// this component. Awake assigns it.
    /// </summary>
    public static GameController instance;
    protected static Game game;
    public bool DEBUG_MODE;

    /// <summary>
    /// Length of every raycast. Awake sets it to the camera's far clip plane.
    /// </summary>
    private float hitDistance;

    /// <summary>
    /// Hive cards pinned in front of the camera. A card's position in this list decides its screen
    /// slot in UpdateHighlightedHiveCardsPosition.
    /// </summary>
    private List<Card> highlightedHiveCards = new List<Card>();
    private VictoryDialog victoryBox;

    /// <summary>
    /// Card zoomed by a long press. It is cleared on release.
    /// </summary>
    static CardView zoomedCard;
    /// <summary>
    /// Card under the pointer when the current press started. On release it becomes
    /// lastClickedCard, which the next release compares against to detect a double tap.
    /// </summary>
    static CardView clickedCard;
    static CardView lastClickedCard;
    public static CardView fullyZoomedCard;
    /// <summary>
    /// Screen position where the press started. Drag distance and drag direction are measured from
    /// here.
    /// </summary>
    private Vector3 touchStart;
    private CardView draggedCard;
    /// <summary>
    /// Seconds the current press has been held. It is reset on press and on release.
    /// </summary>
    private float touchTimer;
    private float lastClickTime;

    /// <summary>
    /// Set when the press began over a UI element, so game input ignores that press.
    /// </summary>
    private bool lastTouchOnUI;
    private bool hasMultipleTouches;
    /// <summary>
    /// Stays true after a multi-touch until every finger is lifted, so the release that ends a
    /// pinch is not read as a targeting tap.
    /// </summary>
    private bool hadMultipleTouches;

    /// <summary>
    /// Acquire and deploy requests sent but not yet confirmed. While it is non-empty, the Done
    /// button does nothing.
    /// </summary>
    private List<UndoData> pendingCards = new List<UndoData>();
    /// <summary>
    /// Undo stack for the acquire phase. Entries are promoted from pendingCards when CARD_ACQUIRED
    /// arrives.
    /// </summary>
    private List<UndoData> acquiredCards = new List<UndoData>();
    /// <summary>
    /// Undo stack for the deploy phase. Entries are filled from the CARD_PLAYED notification when
    /// the card left a hand controlled by the local player.
    /// </summary>
    private List<UndoData> deployedCards = new List<UndoData>();
    /// <summary>
    /// Views currently shown in the combat close-up. CombatView rebuilds this list and
    /// EndCombatView un-zooms it.
    /// </summary>
    private List<CardView> combatCards = new List<CardView>();

    /// <summary>
    /// The ability now choosing targets. While it is set, StartAbility refuses to start another
    /// ability.
    /// </summary>
    public static Ability targetingAbility;
    /// <summary>
    /// An ability whose targets are fixed but which waits for OptionalResolution to receive the
    /// chosen option index.
    /// </summary>
    public static Ability optionalResolution;
    /// <summary>
    /// FIFO queue of triggered abilities. Update starts at most one per frame, and only while no
    /// ability is targeting.
    /// </summary>
    public static List<Ability> triggeredAbilities = new List<Ability>();

    public static bool browsingMode = false;
    static bool combatMode = false;

    public Division activeDivision { get { return Division.activeDivision; } }


    /// <summary>
    /// game.divisions rotated so the local active division comes first. Index d picks
    /// laneHolders[d], handHolders[d] and divisionHolders[d] in SetupBoard.
    /// </summary>
    public List<Division> relativeOrderDivisions;


    /// <summary>
    /// Acts only in DEPLOY and only on the top of the deploy stack. If that entry is still for the
    /// original card, the replacement takes its place and keeps the same origin container. For
    /// example, top (A, hand H) becomes (replacement, hand H).
    /// </summary>
    public void ReplaceUndoStack(Card original, Card replacement)
    {
        if ( Game.currentPhase == GamePhase.DEPLOY && deployedCards.Count > 0 )
        {
            int i = deployedCards.Count - 1;
            var undo = deployedCards[i];
            if ( undo.card == original )
                deployedCards[i] = new UndoData(replacement, undo.originalContainer);
        }
    }

    /// <summary>
    /// Empties both undo stacks. pendingCards is left untouched, so requests still in flight are
    /// still tracked.
    /// </summary>
    public void ClearUndo()
    {
        acquiredCards.Clear();
        deployedCards.Clear();
    }
    

    //**************************************************
    // Initialization and configuration.
    //**************************************************
    void Awake()
    {
        instance = this;
        // Creates empty slots only. RearrangeCombatHolders, reached through OrderDivisions, later
        // creates the actual holder objects.
        combatHolders = new Transform[combatLaneHolders.Length];
        // The camera stays off until SetupBoard turns it on.
        gameCamera.gameObject.SetActive(false);

        game = Game.instance;
        hitDistance = gameCamera.Camera.farClipPlane;

        lastClickTime = Time.realtimeSinceStartup;

        // Static fields keep their values across scene loads, so the previous match's zoom,
        // browsing and ability state is reset here.
        browsingMode = false;
        fullyZoomedCard = null;
        lastClickedCard = null;
        clickedCard = null;
        zoomedCard = null;
        optionalResolution = null;
        targetingAbility = null;
        triggeredAbilities = new List<Ability>();

        // Registers for every notification handled in Notify. OnDestroy removes the registration.
        NotificationCenter.AddListener(this, Notification.PHASE_STARTED);
        NotificationCenter.AddListener(this, Notification.COMBAT_PHASE_STARTED);
        NotificationCenter.AddListener(this, Notification.ABILITY_PLAYED);
        NotificationCenter.AddListener(this, Notification.ABILITY_TRIGGERED);
        NotificationCenter.AddListener(this, Notification.ABILITY_CANCELED);
        NotificationCenter.AddListener(this, Notification.VICTORY);
        NotificationCenter.AddListener(this, Notification.GAME_OVER);
        NotificationCenter.AddListener(this, Notification.DIVISION_REMOVED);

        NotificationCenter.AddListener(this, Notification.HIVE_CARD_HIGHLIGHTED);
        NotificationCenter.AddListener(this, Notification.CARD_BURNED);

        NotificationCenter.AddListener(this, Notification.CARD_ACQUIRED);
        NotificationCenter.AddListener(this, Notification.CARD_ACQUIRE_CANCELED);
        NotificationCenter.AddListener(this, Notification.CARD_PLAYED);
        NotificationCenter.AddListener(this, Notification.CARD_PLAY_CANCELED);

        // The in-game UI stays hidden until Initialize has finished building the board.
        inGameUI.gameObject.SetActive(false);
    }
    /// <summary>
    /// Coroutine that builds the board. Only the master client creates the networked scene objects.
    /// Every client then sets its active division, orders the divisions and scales its hand
    /// holders.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if ( PhotonNetwork.isMasterClient )
        {
            GameObject waveDashboard;

            // InstantiateSceneObject is the Photon call for room-owned objects and is called here
            // only on the master client. The holder transform only supplies the spawn position.
            waveDashboard = PhotonNetwork.InstantiateSceneObject("Board/WaveDashboard",
                instance.waveDashboardHolder.position, Quaternion.identity, 0, null);

            var cardDashboard = waveDashboard.GetComponent<CardDashboard>();

            // For a loaded game, deck i of the dashboard is restored from saved troop deck i
            // before initialization, and the heroic deck is restored with its cards instantiated.
            if ( Game.gameStartMode == GameStartMode.LOAD )
            {
                var state = Game.stateToLoad;

                for ( int d = 0; d < state.troopDecks.Count; d++ )
                    cardDashboard.decks[d].LoadStateDeck(state.troopDecks[d]);

                Game.heroicTroopsDeck.LoadState(state.heroicDeck, instantiateCards: true);
            }

            // Waits until the dashboard has finished initializing before the heroes are added to
            // it.
            yield return instance.StartCoroutine(cardDashboard.Initialize());
        
            // For a new game, every hero troop listed by each expansion is instantiated at the
            // origin and put in the dashboard's heroic container.
            if (Game.gameStartMode != GameStartMode.LOAD)
            {
                // Load out all heros (they might be placed causing stuff to happen in the deck initialization
                foreach (var expansion in Game.instance.Expansions)
                {
                    foreach (CardID id in expansion.troopCards)
                    {
                        if (id.IsHeroTroop())
                        {
                            GameObject heroObject = PhotonNetwork.InstantiateSceneObject(Card.PathForID(id),
                                Vector3.zero, Quaternion.identity, 0, null);
                            cardDashboard.heroicContainer.AddCard(heroObject.GetComponent<Card>());
                        }
                    }
                }

            }
        
            // The placeholder holders are destroyed once the real dashboards exist at their
            // positions.
            Destroy(instance.waveDashboardHolder.gameObject);

            PhotonNetwork.InstantiateSceneObject("Board/ItemDashboard", instance.itemDashboardHolder.position,
                Quaternion.identity, 0, null);
            Destroy(instance.itemDashboardHolder.gameObject);

            GameObject newObj = PhotonNetwork.InstantiateSceneObject("Board/HiveDecks", Vector3.zero, 
                Quaternion.identity, 0, null);
            newObj.transform.parent = instance.transform;
            // Limbo is created far above the board, at a height of 1000.
            newObj = PhotonNetwork.InstantiateSceneObject("Board/Limbo", new Vector3(0,1000,0), Quaternion.identity, 0, null);
            newObj.transform.parent = instance.transform;

        }

        // Runs on every client, including the ones that skipped the master-only setup above.
        Division.activeDivision = Game.DivisionForPlayer(Player.localPlayer);
        instance.OrderDivisions();
        instance.inGameUI.gameObject.SetActive(true);

        // Each hand holder's scale and local position shrink by the same factor of 1/1.5. For
        // example, a local position of (30, 0, 15) becomes (20, 0, 10).
        foreach ( var holder in instance.handHolders )
        {
            var trans = holder.transform;
            const float scaleFactor = 1/1.5f;
            trans.localScale *= scaleFactor;
            trans.localPosition *= scaleFactor;
        }
    }
    /// <summary>
    /// Rotates the turn order until the active division is in front, then rebuilds the combat
    /// holders. For example, [A, B, C, D] with C active becomes [C, D, A, B].
    /// Division.activeDivision must be in game.divisions for the loop to end.
    /// </summary>
    public void OrderDivisions()
    {
        // Sort by turn order
        var divs = new Queue<Division>(game.divisions);
        while ( divs.Peek() != Division.activeDivision )
        {
            var temp = divs.Dequeue();
            divs.Enqueue(temp);
        }
        relativeOrderDivisions = new List<Division>(divs);
        RearrangeCombatHolders();
    }




    //*******************************************
    // Input handling
    //*******************************************
    internal Transform[] combatHolders;
    void Update()
    {
        // Nothing is processed until the Game reference exists.
        if ( !game )
            return;
        
        // Latches multi-touch: once set, the flag only clears on a frame with no touches.
        if ( !hadMultipleTouches )
            hadMultipleTouches = hasMultipleTouches;
        else if (Input.touches.Length == 0)
            hadMultipleTouches = false;

        hasMultipleTouches = Input.touches.Length > 1;
        //**************************************
        // Ability handling
        //**************************************
        if ( !targetingAbility && triggeredAbilities.Count > 0 )
        {
            ControlEnabled();

            Ability t = triggeredAbilities[0];
            triggeredAbilities.RemoveAt(0);
            StartAbility(t);

            return;
        }
        // When control is off or several fingers are down, any drag, zoom and click tracking is
        // cancelled, so no gesture survives into the next press.
        if ( ! ControlEnabled() || hasMultipleTouches )
        {
            if ( draggedCard )
            {
                draggedCard.StopDragging();
                draggedCard = null;
            }
            if ( fullyZoomedCard )
                FullZoom(null);
            if ( zoomedCard )
            {
                zoomedCard.ZoomOut();
                zoomedCard = null;
            }
            clickedCard = null;
            lastClickedCard = null;
            return;
        }
        // The && binds first: this runs while a button is held with no drag, or on the frame of a
        // press. A press over UI, whether mouse or any touch, ends input handling for that frame.
        if ( !draggedCard && Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) )
        {
            //find where we touched, start with mouse position
            lastTouchOnUI = false;

            if ( UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
                lastTouchOnUI = true;

            //check each touch position
            foreach ( Touch t in Input.touches )
            {
                if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(t.fingerId))
                {
                    lastTouchOnUI = true;
                    break;
                }
            }
            if ( lastTouchOnUI )
                return;
        }
        // A release after a UI press only closes the hover zoom when nothing is being dragged. A
        // drag in progress falls through so its drop is still resolved.
        if ( Input.GetMouseButtonUp(0) && lastTouchOnUI )
        {
            lastTouchOnUI = false;
            if ( !draggedCard )
            {
                if ( zoomedCard )
                {
                    zoomedCard.ZoomOut();
                    zoomedCard = null;
                }
                return;
            }
        }

        // While a card is fully zoomed, any release closes it. If the player is not ready and the
        // release hit a playable ability collider on that card, the ability starts instead. A
        // division card is only dropped from fullyZoomedCard; any other card is un-zoomed
        // instantly first.
        if ( fullyZoomedCard && Input.GetMouseButtonUp(0) )
        {
            lastClickTime = Time.realtimeSinceStartup;
            touchTimer = 0f;
            
            if ( !Player.Ready )
            {
                Ray fullZoomRay = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit fullZoomHit;
                if ( Physics.Raycast(fullZoomRay, out fullZoomHit, hitDistance, zoomedLayerMask) )
                {
                    if ( fullZoomHit.transform.gameObject.layer == LayerMask.NameToLayer("Ability") )
                    {
                        Ability ability = fullyZoomedCard.AbilityForCollider(fullZoomHit.collider);
                        if (ability != null && ability.CanBePlayed)
                        {
                            if ( fullyZoomedCard.Card.type != CardType.DIVISION )
                            {
                                FullZoom(null, true);
                            }
                            else
                                fullyZoomedCard = null;

                            StartAbility(ability);
                            return;
                        }
                    }
                }

            } 
            FullZoom(null);
        	return;
        }

        // Targeting runs every frame, because the arm timer in ResolveTargeting counts down
        // through Time.deltaTime.
        if ( targetingAbility)
        {
            ResolveTargeting();
        }

        // In the combat close-up, the first release closes the view. If the player is not ready
        // and the release hit a playable ability collider, that ability starts. The return keeps
        // normal card handling out of this frame.
        if (combatMode)
        {
            if ( Input.GetMouseButtonUp(0) )
            {
                EndCombatView();
                if ( !Player.Ready )
                {
                    Ray combatRay = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit combatHit;
                    if ( Physics.Raycast(combatRay, out combatHit, hitDistance, zoomedLayerMask)
                        && combatHit.transform.gameObject.layer == LayerMask.NameToLayer("Ability") )
                    {
                        // Ability colliders sit two levels below the object that carries the
                        // CardView.
                        CardView combatCardView = combatHit.transform.parent.parent.GetComponent<CardView>();
                        Ability ability = combatCardView.AbilityForCollider(combatHit.collider);
                        if ( ability != null && ability.CanBePlayed )
                            StartAbility(ability);
                    }
                }
            }
            return;
        }


        // On press, the timer and start point are reset and the card under the pointer, if any,
        // becomes clickedCard.
        if ( Input.GetMouseButtonDown(0) )
        {
            touchTimer = 0f;
            touchStart = Input.mousePosition;
            Ray ray = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, hitDistance, cardLayerMask))
            {
                var newClickedCard = hit.transform.GetComponent<CardView>();
                clickedCard = newClickedCard;
            }
        }
        if ( Input.GetMouseButton(0) )
        {
            touchTimer += Time.deltaTime;
           
            // Hover zoom starts once the press has been held longer than zoomTime (more than 0.2
            // s), but not while dragging or browsing.
            if ( clickedCard && !draggedCard && !browsingMode && !zoomedCard && touchTimer > zoomTime )
                zoomedCard = clickedCard.Zoom();
            // In browsing mode, holding a card moves the browser selection to it every frame.
            if ( clickedCard && !draggedCard && browsingMode )
                browsingView.MoveSelection(clickedCard);

            if ( !draggedCard )
            {
                if ( clickedCard )
                {
                    // A drag needs squared movement above 900. For example, a move of (25, 20)
                    // gives 625 + 400 = 1025, so it drags. Browsing and targeting both block it.
                    var doDrag = ( Input.mousePosition - touchStart).sqrMagnitude > dragSqrMag * dragSqrMag 
                        && !browsingMode && targetingAbility == null;
                    CardView t = null;
                    Ray ray = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if ( Physics.Raycast(ray, out hit, hitDistance, cardLayerMask) )
                        t = hit.transform.GetComponent<CardView>();

                    // Inside a browsing container, sliding onto another card retargets the press
                    // to that card. A drag is then allowed only inside a cone around the drag
                    // axis.
                    if ( t && t.containerView && t.containerView.browsingMode != BrowsingMode.NONE )
                    {
                        if ( t != clickedCard )
                        {
                            clickedCard = t;
                            // The start point moves to the new card, so the drag distance is
                            // measured from there.
                            touchStart = Input.mousePosition;
                            if ( zoomedCard )
                            {
                                zoomedCard.ZoomOut();
                                if ( clickedCard )
                                    zoomedCard = clickedCard.Zoom();
                            }
                        }
                        // The absolute angle lies between 0 and 180. With HORIZONTAL browsing the
                        // centre is 90, so only angles between 30 and 150 (mostly vertical moves)
                        // drag. For example, (10, 40) gives about 76 degrees and drags. With the
                        // centre at 0, only angles below 60 drag.
                        var dirVector = Input.mousePosition - touchStart;
                        var angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;
                        var center = clickedCard.containerView.browsingMode == BrowsingMode.HORIZONTAL ? 90 : 0;
                        angle = Mathf.Abs(angle); 
                        if ( angle > center - dragThreshold && angle < center + dragThreshold )
                            doDrag = doDrag && !browsingMode && !targetingAbility && !Player.Ready;
                        else
                            doDrag = false;
                    }

                    // The drag starts only if the card allows play. Starting it cancels the hover
                    // zoom.
                    if ( doDrag && clickedCard && clickedCard.CanPlay )
                    {
                        draggedCard = clickedCard;
                        draggedCard.StartDragging();
                        if ( zoomedCard )
                        {
                            zoomedCard.ZoomOut();
                            zoomedCard = null;
                        }
                    }
                }
            }
            else
            {
                //Drag Card
                Ray ray = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if ( Physics.Raycast(ray, out hit, hitDistance, dragLayerMask) )
                {
                    Vector3 point = hit.point;
                    point.y += 10;
                    draggedCard.transform.position = point;
                    point.y += 100;
                    if (Physics.Raycast(point, -draggedCard.transform.up, out hit))
                    {
                        point.y = hit.point.y + 10;
                        draggedCard.transform.position = point;
                    }
                }
                // In multiplayer, a card dragged out of a hand owned by another division is put
                // back and all press state is cleared.
                if ( !Game.soloPlay && draggedCard.containerView.Container.type == ContainerType.HAND 
                    && draggedCard.Card.owner != Division.activeDivision )
                {
                    draggedCard.StopDragging();
                    clickedCard = null;
                    zoomedCard = null;
                    draggedCard = null;
                }
            }
        }


        // On release, a drag is resolved against the container under the pointer. The container is
        // null when the ray hits none.
        if ( Input.GetMouseButtonUp(0) )
        {
            touchTimer = 0f;
            if ( draggedCard )
            {
                CardContainerView containerView = null;
                Ray ray = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, hitDistance, containerLayerMask))
                    containerView = hit.collider.GetComponent<CardContainerView>();
                    
                ResolveCardDrop(containerView);
            }
            if ( zoomedCard )
                zoomedCard.ZoomOut();
            // Counts as a double tap when no ability is targeting and the previous release, on the
            // same card, was under 0.5 s ago. For example, releases at 10.0 s and 10.3 s give 0.3
            // s.
            if ( !targetingAbility && Time.realtimeSinceStartup - lastClickTime < doubleClickTime)
            {
                if ( lastClickedCard && lastClickedCard == clickedCard )
                {
                    // Double tap!
                    ResolveDblClick(clickedCard.Card);
                }
            }
            // Recorded on every release, so the next release measures its gap and card from this
            // one.
            lastClickTime = Time.realtimeSinceStartup;
            lastClickedCard = clickedCard;

            // All per-press state is cleared, so the next press starts fresh.
            clickedCard = null;
            zoomedCard = null;
            draggedCard = null;
        }
    }

    /// <summary>
    /// The checks run in this order. A card in combat opens the combat close-up, unless it is a
    /// division card, which is fully zoomed if revealed. A card in the trash opens the trash
    /// browser. Any other revealed card is fully zoomed.
    /// </summary>
    void ResolveDblClick(Card clickedCard)
    {
        if ( Game.CardsInCombat.Contains(clickedCard) )
        {
            if ( clickedCard.type != CardType.DIVISION )
                StartCoroutine(CombatView());
            else
            {
                if (clickedCard.revealed)
                    FullZoom(clickedCard.view);
            }
        }
        else if ( clickedCard.IsInTrash && !browsingMode) 
        {
                ViewCardContainer(clickedCard.container, true);
        }
        else if ( clickedCard.revealed )
        {
            FullZoom(clickedCard.view);
        }
    }

    /// <summary>
    /// Selecting a division counts as a target only while the targeting ability accepts DIVISION
    /// cards. The division's view is passed to ResolveTargeting as a direct target.
    /// </summary>
    public static void DidSelectDivision(Division d)
    {
        if ( targetingAbility && targetingAbility.targetTypes.Contains(CardType.DIVISION) )
        {
            instance.ResolveTargeting(d.view);
        }
    }
    /// <summary>
    /// Works as a toggle: when the browser is open it closes, otherwise the division's hand opens.
    /// </summary>
    public static void ShowHand(Division d)
    {
        if (browsingMode)
        {
            instance.EndBrowsing();
            return;
        }
        instance.ViewCardContainer(d.hand, false);
    }

    /// <summary>
    /// Ignored while a container is already being browsed. The current targeting ability goes to
    /// the browser along with the trash flag, so the browser can show valid targets.
    /// </summary>
    public void ViewCardContainer(CardContainer c, bool viewTrash)
    {
        if ( browsingMode )
            return;

        inGameUI.ShowOverlay(true);
        browsingView.viewTrash = viewTrash;
        browsingView.targetingAbility = targetingAbility;
        browsingMode = true;
        browsingView.Container = c;
    }

    /// <summary>
    /// Hides the overlay, clears the static flag and closes the browser view.
    /// </summary>
    public void EndBrowsing()
    {
        inGameUI.ShowOverlay(false);
        browsingMode = false;
        browsingView.EndBrowsing();
    }

    /// <summary>
    /// Decides what a drop does from the current phase, the card type and the container the drop
    /// landed on (null for none).
    /// </summary>
    private void ResolveCardDrop(CardContainerView ccv)
    {
        switch ( Game.currentPhase )
        {
            case GamePhase.ACQUIRE:
                switch ( draggedCard.Card.type )
                {
                    // A resource is played when dropped anywhere except a hand, including empty
                    // space. Dropped on a hand, it is settled into that hand.
                    case CardType.RESOURCE:
                        //There's an extra check here: Resources are always on the board and can only
                        // be played in game by dragging OFF MAIN BOARD
                        if ( ccv == null || (ccv != null && (ccv.Container.type != ContainerType.HAND) ) )
                        {
                            draggedCard.Card.Play();
                        }
                        else
                        {
                            draggedCard.StopDragging(ccv);
                        }
                        break;
                    case CardType.TROOP:
                    case CardType.ITEM:
                        // Troops and items are acquired only by dropping them on a hand. Any other
                        // drop clears the target before the card is put back.
                        if ( ccv && ccv.Container.type == ContainerType.HAND )
                        {
                            AcquireCardRequest(draggedCard.Card);
                        }
                        else
                        {
                            ccv = null;
                            draggedCard.StopDragging(ccv);
                        }
                        break;
                    default:
                        draggedCard.StopDragging(ccv);
                        break;
                }
                break;
            case GamePhase.DEPLOY:
            case GamePhase.COMBAT:
                if ( draggedCard.Card.type == CardType.ITEM )
                {
                    // Items that are neither equipment nor deployable are instant effects: any
                    // drop casts their active ability.
                    var item = draggedCard.Card as ItemCard;
                    if ( !item.IsEquipment && !item.isDeployable )
                    {
                        // it's an instant effect card, skipping
                        StartAbility(draggedCard.Card);
                        return;
                    }
                }
                // A lane that accepts the card receives a play request. A card coming from a hand
                // is remembered in pendingCards, and its view stays non-interactable until
                // CARD_PLAYED or CARD_PLAY_CANCELED arrives.
                if ( ccv && ccv.Container.type == ContainerType.LANE && ccv.CanTakeCard(draggedCard))
                {
                    Card c = draggedCard.Card;
                    if ( c.container.type == ContainerType.HAND )
                        pendingCards.Add(new UndoData(c, c.container));
                    draggedCard.interactable = false;
                    draggedCard.Card.PlayCardRequest(ccv.Container);
                }
                else
                    draggedCard.StopDragging();
                break;
            case GamePhase.WRAP_UP:
                // In wrap-up, a card dropped anywhere but a hand goes to the active division's
                // deck view.
                CardContainerView containerView = Division.activeDivision.deck.view;
                if (!ccv || ccv && ccv.Container.type != ContainerType.HAND)
                    draggedCard.StopDragging(containerView, true);
                else
                    draggedCard.StopDragging(ccv);
                break;
            default:
                if ( ccv && ccv.CanTakeCard(draggedCard) )
                    draggedCard.StopDragging(ccv);
                else
                    draggedCard.StopDragging();
                break;
        }
    }


    /// <summary>
    /// Refuses cards that are not in the market, and cards the active division cannot afford unless
    /// DEBUG_MODE is set. For example, a cost of 3 with 2 Xenosathem is refused. An accepted card
    /// is tracked as pending and requested from the game.
    /// </summary>
    public void AcquireCardRequest(Card c)
    {
        NortecCard card = c as NortecCard;
        var pos = activeDivision.hand.view;
        
        if ( card.container.type != ContainerType.MARKET )
            pos = null;
        else if ( !DEBUG_MODE && activeDivision.Xenosathem < card.cost )
            pos = null;

        if ( pos )
        {
            pendingCards.Add(new UndoData(card, card.container));
            game.AcquireCardRequest(card, activeDivision);
            // On the master client the card is left for the CARD_ACQUIRED handler, which also
            // settles it into the hand view.
            if (!PhotonNetwork.isMasterClient)
            {
                // Responde para a carta que esta tudo bem
                c.view.StopDragging(pos);
            }
        }
        else
        {
            c.view.StopDragging();
        }
    }

    /// <summary>
    /// Routes to the undo for the current phase. Other phases do nothing.
    /// </summary>
    public void UndoClicked()
    {
        if (Game.currentPhase == GamePhase.ACQUIRE)
            UndoAcquire();
        else if (Game.currentPhase == GamePhase.DEPLOY)
            UndoDeploy();
    }

    /// <summary>
    /// Pops the newest acquisition and refunds its cost unless DEBUG_MODE is set (a cost-4 card
    /// gives back 4). It then clears the owner and puts the card back in its original container
    /// directly, without a network request.
    /// </summary>
    public bool UndoAcquire()
    {
        if ( Game.currentPhase != GamePhase.ACQUIRE )
            return false;

        if ( acquiredCards.Count <= 0 )
            return false;

        Card c = acquiredCards[acquiredCards.Count-1].card;
        CardContainer cont = acquiredCards[acquiredCards.Count - 1].originalContainer;
        acquiredCards.RemoveAt(acquiredCards.Count - 1);
        if (!DEBUG_MODE)
            c.owner.Xenosathem += c.cost;
        c.Owner = null;
        cont.AddCard(c);
        // We don't need to replicate this information to the other clients!
        return true;
    }
    /// <summary>
    /// Pops the newest deployment and asks the original container, through AddCardRequest, to take
    /// the card back. Unlike UndoAcquire, it does not call AddCard directly.
    /// </summary>
    public bool UndoDeploy()
    {
        if (Game.currentPhase != GamePhase.DEPLOY)
            return false;

        if (deployedCards.Count <= 0)
            return false;

        var undoData = deployedCards[deployedCards.Count - 1];
        deployedCards.RemoveAt(deployedCards.Count - 1);
        undoData.originalContainer.AddCardRequest(undoData.card);

        return true;
    }

    /// <summary>
    /// True under the same conditions as UndoAcquire and UndoDeploy, so the UI can match what an
    /// undo would do.
    /// </summary>
    public bool CanUndo
    {
        get
        {
            if (Game.currentPhase == GamePhase.ACQUIRE && acquiredCards.Count > 0)
                return true;
            else if (Game.currentPhase == GamePhase.DEPLOY && deployedCards.Count > 0)
                return true;
            return false;
        }
    }


    /// <summary>
    /// Starts the card's active ability. A null ability is ignored by the overload.
    /// </summary>
    public void StartAbility(Card c)
    {
        StartAbility( c.activeAbility );
    }
    /// <summary>
    /// Guards against a null ability, an ability already targeting, and an ability that cannot be
    /// played. An ability with targets becomes targetingAbility and waits for ResolveTargeting. An
    /// ability without targets runs PrePlay, then either plays at once or is parked as
    /// optionalResolution.
    /// </summary>
    private void StartAbility(Ability a)
    {
        Debug.Log("Starting ability: " + a);
        if ( a == null )
            return;
        if (targetingAbility )
        {
            Debug.LogError("Trying to start ability with targeting ability up", targetingAbility);
            return;
        }
        if (!a.CanBePlayed)
        {
            Debug.LogWarning("GameController let an ability be played that couldn't:  " + targetingAbility);
            return;
        }
        a.StartAbility();
        targetingAbility = a;
        // A Telekinesis cast in deploy clears both undo stacks.
        if (Game.currentPhase == GamePhase.DEPLOY && targetingAbility.card != null && targetingAbility.card.id == CardID.TELEKINESIS)
            ClearUndo();

        if (targetingAbility.numTargets != 0)
        {
            if (targetingAbility.targets == null)
                targetingAbility.targets = new List<Card>();

            targetingAbility.card.view.WillCast();
            NotificationCenter.Announce(Notification.ABILITY_IS_TARGETTING);
            // Abilities that target decks or divisions get a StaticViewTargeting helper.
            // PlayAbility or the Done button closes it.
            if (targetingAbility.targetContainers.Contains(ContainerType.DECK) || targetingAbility.targetContainers.Contains(ContainerType.DIVISION))
                staticViewTargeting = new StaticViewTargeting(targetingAbility);
        }
        else
        {
            // Even with no targets, an empty list is supplied, so PrePlay and Play receive an
            // empty array rather than null.
            if (targetingAbility.targets == null)
                targetingAbility.targets = new List<Card>();
            
            targetingAbility.PrePlay(targetingAbility.targets.ToArray());
            if (!targetingAbility.optionalResolution)
            {
                targetingAbility.Play(targetingAbility.targets.ToArray());
                targetingAbility = null;
            }
            else
            {
                optionalResolution = targetingAbility;
                targetingAbility = null;
            }
        }
    }


    /// <summary>
    /// Helper for deck and division targeting. It lives until the ability plays or is cancelled.
    /// </summary>
    StaticViewTargeting staticViewTargeting;
    /// <summary>
    /// A tap on a valid target arms abilityResolvingTarget for 0.25 s before it is committed.
    /// Tapping the same card again inside that window disarms it and full-zooms the card instead.
    /// </summary>
    float abilityResolvingTimer;
    CardView abilityResolvingTarget;
    void ResolveTargeting(CardView targetCardView = null)
    {
        // if we've started full casting for some reason, oh well
        if ( combatMode )
            EndCombatView();

        // Nothing is targeted while an optional resolution waits for its option index.
        if ( optionalResolution )
            return;

        // The timer only counts down while a target is armed, because of && short-circuiting. When
        // it runs out, a single-target ability plays at once. A multi-target ability toggles a
        // duplicate off when repeats are not allowed, and otherwise adds the target, playing when
        // the count reaches numTargets. For example, with numTargets 2 the second add plays.
        if ( abilityResolvingTarget && (abilityResolvingTimer -= Time.deltaTime) <= 0 )
        {
            targetCardView = abilityResolvingTarget;
            abilityResolvingTarget = null;

            if ( targetingAbility.numTargets == 1 )
            {
                targetingAbility.targets.Add(targetCardView.Card);
                PlayAbility();
            }
            else if ( !targetingAbility.allowSameTargets && targetingAbility.targets.Contains(targetCardView.Card) )
            {
                targetingAbility.targets.Remove(targetCardView.Card);
            }
            else
            {
                targetingAbility.targets.Add(targetCardView.Card);
                if (targetingAbility.targets.Count == targetingAbility.numTargets)
                    PlayAbility();
            }

            return;
        }

        // Only a release that does not end a pinch can pick a target.
        if (!hadMultipleTouches && Input.GetMouseButtonUp(0))
        {
            Ray ray = gameCamera.Camera.ScreenPointToRay(Input.mousePosition);
            // A release while a card is hover-zoomed only un-zooms it and consumes the tap.
            if ( zoomedCard )
            {
                zoomedCard.ZoomOut();
                zoomedCard = null;
                return;
            }

            RaycastHit hit;
            // A card hit by the ray counts only if it is the card the press began on, so sliding
            // onto another card does not target it.
            if ( !targetCardView && Physics.Raycast(ray, out hit, hitDistance, cardLayerMask) )
            {
                targetCardView = hit.collider.GetComponent<CardView>();
                if ( targetCardView != clickedCard )
                    targetCardView = null;
            }

            // Tapping a card in the trash opens the trash browser instead of targeting.
            if ( targetCardView && !browsingMode && targetCardView.Card.IsInTrash )
            {
                ViewCardContainer(clickedCard.Card.container, true);
                return;
            }
            if (targetCardView && targetingAbility.CanTarget(targetCardView.Card) )
            {
                // The first tap arms the target. Inside the browser, a tap on a card that is not
                // selected only selects it.
                if ( targetCardView != abilityResolvingTarget )
                {
                    // if we're in the Browser, un-track the old image and resolve on this one
                    if ( browsingMode && browsingView.SelectedCard != targetCardView )
                    {
                        browsingView.SelectedCard = targetCardView;
                        return;
                    }
                    abilityResolvingTarget = targetCardView;
                    abilityResolvingTimer = 0.25f;
                }
                else
                {
                    abilityResolvingTarget = null;
                    if (targetCardView != null && targetCardView.Card.revealed)
                        FullZoom(targetCardView, false);
                }
                return;
            }
        }
    }

    /// <summary>
    /// targetingAbility is cleared before Play, so a StartAbility reached during Play is not
    /// refused by its guard. The targeting helpers and the browser close only after a non-optional
    /// play.
    /// </summary>
    private void PlayAbility()
    {
        targetingAbility.PrePlay(targetingAbility.targets.ToArray());

        if (!targetingAbility.optionalResolution)
        {
            Ability playing = targetingAbility;
            targetingAbility = null;
            playing.Play(playing.targets.ToArray());
            if (staticViewTargeting != null)
                staticViewTargeting.Close();
            staticViewTargeting = null;
            if (browsingMode)
                EndBrowsing();
            CardView.EndCastingAnimations(playing.card.view);
        }
        else
        {
            optionalResolution = targetingAbility;
            targetingAbility = null;
        }
    }

    /// <summary>
    /// Plays the parked ability with the option picked, then clears both ability slots.
    /// optionalResolution must be set before this is called.
    /// </summary>
    public static void OptionalResolution(int optionalIndex)
    {
        optionalResolution.Play(optionalResolution.targets.ToArray(), optionalIndex);
        CardView.EndCastingAnimations(optionalResolution.card.view);
        targetingAbility = null;
        optionalResolution = null;
    }

    /// <summary>
    /// Does nothing while requests are unconfirmed. After game over it reopens the victory box.
    /// Otherwise it disables the Done button and then either readies the player, leaves a mandatory
    /// ability waiting, cancels a targeting ability, or plays an ability with optional targets
    /// using the targets chosen so far.
    /// </summary>
    public void OnDoneButtonPressed()
    {
        if ( pendingCards.Count > 0 ) // cards haven't been confirmed to the server yet
            return;

        CardView.EndCastingAnimations();

        if ( Game.currentPhase == GamePhase.GAME_OVER )
        {
            victoryBox.gameObject.SetActive(true);
            return;
        }
        
        inGameUI.doneButton.interactable = false;
        if (!targetingAbility)
        {
            ReadyPlayer();
        }
        else
        {
            if ( targetingAbility.mandatory )
            {
                return;
            }
            if (!targetingAbility.optionalTargets)
            {
                targetingAbility.card.view.StopDragging();
                targetingAbility.CancelTargeting();
                var abi = targetingAbility;
                // The cancel is broadcast with the ability's index in its card's triggered list.
                // IndexOf gives -1 when the ability is not in that list.
                int index = abi.card.triggeredAbilities.IndexOf(abi);
                targetingAbility = null;
                if (staticViewTargeting != null)
                    staticViewTargeting.Close();
                staticViewTargeting = null;
                NotificationCenter.NetAnnounce(Notification.ABILITY_CANCELED, abi.card, index);
            }
            else
            {
                targetingAbility.Play(targetingAbility.targets.ToArray());
                targetingAbility = null;
            }
        }
    }

    /// <summary>
    /// Returns an empty string for a null or empty list. For example, divisions titled Alpha and
    /// Bravo give the base warning, a new line, "(Alpha, Bravo)", a new line, then the question.
    /// </summary>
    private static string FormatWarning(List<Division> divisions, string baseWarning, string question)
    {
        if (divisions == null || divisions.Count <= 0)
            return string.Empty;

        var buffer = new System.Text.StringBuilder();
        buffer.AppendLine(baseWarning).Append("(").Append(divisions[0].title);
        for (int i = 1; i < divisions.Count; i++)
            buffer.Append(", ").Append(divisions[i].title);
        buffer.AppendLine(")").Append(question);
        return buffer.ToString();
    }

    /// <summary>
    /// A player who is already ready is simply un-readied. Otherwise the divisions this client
    /// controls (all of them in solo play) are checked for resources or deployable cards left
    /// unused, and any found produce a confirmation dialog instead of readying at once.
    /// </summary>
    void ReadyPlayer()
    {
        if (Player.Ready)
        {
            Player.Ready = false;
            return;
        }

        // First, check conditions for warnings
        string warning = string.Empty;
        List<Division> divisions;
        if (Game.soloPlay)
        {
            divisions = game.divisions;
        }
        else
        {
            divisions = new List<Division>();
            divisions.Add(activeDivision);
        }

        List<Division> divisionsWithXeno = new List<Division>();

        // This block can be more efficient, but is simpler to understand this way
        switch (Game.currentPhase)
        {
            // In acquire, Xenosathem left in any pool warns first. If none is left, a resource
            // card still in hand gives the same warning.
            case GamePhase.ACQUIRE:
                foreach (var division in divisions)
                    if (division.Xenosathem > 0)
                        divisionsWithXeno.Add(division);
                if (divisionsWithXeno.Count > 0)
                    warning = FormatWarning(divisionsWithXeno, "You still have Xenosathem in your pool.", "Are you sure you want to continue?");
                else
                {
                    foreach (var division in divisions)
                        foreach (var card in division.hand)
                            if (card.type == CardType.RESOURCE)
                            {
                                divisionsWithXeno.Add(division);
                                break;
                            }
                    if (divisionsWithXeno.Count > 0)
                        warning = FormatWarning(divisionsWithXeno, "You still have Xenosathem in your pool.", "Are you sure you want to continue?");
                }

                break;
            // In deploy, a troop, equipment or deployable item left in a hand marks that division.
            case GamePhase.DEPLOY:
                foreach (var division in divisions)
                {
                    foreach (var card in division.hand)
                    {
                        if (card.type == CardType.TROOP)
                        {
                            divisionsWithXeno.Add(division);
                            break;
                        }
                        else if (card.type == CardType.ITEM)
                        {
                            var item = card as ItemCard;
                            if (item.IsEquipment || item.isDeployable)
                            {
                                divisionsWithXeno.Add(division);
                                break;
                            }
                        }
                    }
                }
                if (divisionsWithXeno.Count > 0)
                    warning = FormatWarning(divisionsWithXeno, "You still have deployable cards in your hand.", "Are you sure you want to continue?");
                break;
        }

        // Ok, is there any warning?
        if (warning.Length == 0)
        {
            // Player.Ready is known to be false here, so this sets it to true.
            Player.Ready = !Player.Ready;
        }
        else
        {
            var dialog = Resources.Load<DialogBox>("UI/ConfirmDialog");
            dialog = Instantiate(dialog);
            dialog.title.text = "WARNING";
            dialog.title.color = Color.yellow;
            dialog.text.text = warning;
            dialog.Click += ClickedReadyWarningDialog;
        }
    }
    /// <summary>
    /// The second button (index 1) confirms and readies the player. Any other button just dismisses
    /// the dialog.
    /// </summary>
    void ClickedReadyWarningDialog(DialogBox dialogBox, Button buttonClicked)
    {
        dialogBox.Dismiss();
        if (dialogBox.buttons.IndexOf(buttonClicked) == 1)
            Player.Ready = true;        
    }

    #region Zooming methods
    /// <summary>
    /// A null card zooms out. Otherwise the current full zoom, if any, is closed and the new card
    /// is zoomed; the braces below always run for a non-null card. CARD_ZOOMED is announced with
    /// the argument either way, so listeners receive null when zooming out.
    /// </summary>
    public static void FullZoom( CardView c, bool instantly = false )
    {
        if ( c != null )
        {
            if ( fullyZoomedCard )
                instance.StartCoroutine(instance.DoFullZoomOut(instantly));
            {
                fullyZoomedCard = c;
                instance.StartCoroutine(instance.DoFullZoom());
            }
        }
        else
        {
            instance.StartCoroutine(instance.DoFullZoomOut(instantly));
        }

        NotificationCenter.Announce(Notification.CARD_ZOOMED, c);
    }
    private IEnumerator DoFullZoom()
    {
        // previousContainer is only set when empty, so the card's first recorded origin survives
        // repeated zooms.
        if ( !fullyZoomedCard.Card.previousContainer )
            fullyZoomedCard.Card.previousContainer = fullyZoomedCard.Card.container;
        
        fullyZoomedCard.FullZoom();
        yield return new WaitForSeconds(0.25f);
    }
    private IEnumerator DoFullZoomOut(bool instantly)
    {
        // The static is cleared before the animation starts, so input stops treating the card as
        // zoomed right away. A card without a container view always un-zooms instantly.
        var toUnzoom = fullyZoomedCard;
        fullyZoomedCard = null;
        if (toUnzoom)
        {
            if (!toUnzoom.containerView)
                instantly = true;
            toUnzoom.FullZoomOut(instantly);
        }
        yield break;
    }
    #endregion



    #region RoundViews

    // All Cards in Combat
    public static IEnumerator CombatView()
    {
        // This gets ALL valid combat cards
        var cardsInCombat = Game.CardsInCombat;
        // Reset the cards of the last combat
        if (instance.combatCards != null)
        {
            // Cards from the previous close-up that are no longer in combat leave their combat
            // zoom. Cards still fighting keep theirs.
            foreach (var card in instance.combatCards)
                if (card && !cardsInCombat.Contains(card.Card))
                    card.EndCombatZoom();
        }
        // The list is rebuilt from the views of every card now in combat.
        instance.combatCards.Clear();
        // Add the cards we are looking at
        foreach (var card in cardsInCombat)
            instance.combatCards.Add(card.view);

        // Put the zoomed canceled
        if (zoomedCard)
            zoomedCard.ZoomOut();
        // Any full zoom closes instantly, and the click history is cleared so the release that
        // opened this view cannot count as a double tap.
        FullZoom(null, true);
        lastClickedCard = null;
        zoomedCard = null;
        
        // Do the visuals
        yield return instance.StartCoroutine(instance.DoCombatView());
    }
    /// <summary>
    /// combatMode turns on before the animations, so Update already routes releases to the
    /// close-up. With one card, it zooms with true. With more, the first card zooms with true and
    /// the second with false, and only the second is waited for. Further cards are not zoomed.
    /// </summary>
    private IEnumerator DoCombatView()
    {
        combatMode = true;
        if (combatCards.Count == 1)
        {
            yield return combatCards[0].StartCoroutine(combatCards[0].CombatZoom(true));
        }
        else
        {
            combatCards[0].StartCoroutine(combatCards[0].CombatZoom(true));
            yield return combatCards[1].StartCoroutine(combatCards[1].CombatZoom(false));
        }
        NotificationCenter.Announce(Notification.CARD_ZOOMED, combatCards);
    }
    public void EndCombatView()
    {
        combatMode = false;
        foreach (var card in combatCards)
        {
            // Destroyed cards, or cards without a container view, are skipped.
            if (!card || !card.Card || !card.containerView) 
                continue;
                card.EndCombatZoom();
        }
        NotificationCenter.Announce(Notification.CARD_ZOOMED, combatCards);
    }

    /// <summary>
    /// Switches to the top-down board. Lanes move to their relative-seat holders over the given
    /// time. Hands and division markers are placed only when the time is 0, so a timed call moves
    /// lanes only.
    /// </summary>
    public void SetupBoard(float time = 0)
    {
        // Reset
        gameCamera.cycleIndex = 0;
        OrderDivisions();
        // Set it on
        gameCamera.gameObject.SetActive(true);
        gameCamera.SwitchMode(CameraMode.TOP);
        for ( int d = 0; d < relativeOrderDivisions.Count; d++ )
        {
            var div = relativeOrderDivisions[d];

            div.lane.MoveTransform(time, Vector3.zero, Quaternion.identity, laneHolders[d]);
            div.lane.ToggleDivisionPanel(false);

            inGameUI.LaneMode(false);
            if ( time == 0 )
            {
                div.hand.view.MoveTransform(time, Vector3.zero, Quaternion.identity, handHolders[d], Vector3.one);
                div.divisionContainer.view.MoveTransform(time, Vector3.zero, Quaternion.identity, divisionHolders[d], Vector3.one);
            }
        }
    }

    /// <summary>
    /// Ignored while a rotation is running. The target's index in game.divisions gives the step
    /// count, and indexes past half the count go the other way. For example, with 4 divisions,
    /// index 3 becomes -1 and index 2 stays 2.
    /// </summary>
    public void RotateDivisions(Division targetDivision, float length = 0.75f)
    {
        // It's an error to request to turn to a given division when we are in the middle of one turn. Queue it for the next round?
        if ( rotatingDivisions )
            return;
        // Find the position of the division requested and calculate where it is relative to us 
        int idx = game.divisions.IndexOf(targetDivision);
        if ( idx < 0 )
        {
            Debug.LogError("Division not found");
            return;
        }

        int diff = idx;
        // If distance is superior to half of the divisions, go the otherway away ( -1)
        if ( idx > game.divisions.Count / 2 )
            diff -= game.divisions.Count;

        StartCoroutine(DoRotateDivision(diff, length));
    }

    bool rotatingDivisions = false;
    /// <summary>
    /// Each step moves every division one holder over, waits for the movement, then rotates
    /// game.divisions to match and makes its first entry the active division. times moves one step
    /// toward zero each pass. Lanes move only in TOP camera mode.
    /// </summary>
    private IEnumerator DoRotateDivision(int times, float length)
    {
        if ( times == 0 )
            yield break;

        int dir = times > 0 ? -1 : 1;
        rotatingDivisions = true;
        while ( times != 0 ) // don't call the whole movement loop when we don't need to rotate anymore
        {
            // Move the lane, dashboard, the hands
            for ( int i = 0; i < game.divisions.Count; i++ )
            {
                var div = game.divisions[i];
                // Wraps the index into the valid range. For example, i = 0 with dir = -1 and 4
                // divisions gives -1, which becomes 3.
                var laneIndex = ( i + dir ) % game.divisions.Count;
                if ( laneIndex < 0 )
                    laneIndex += game.divisions.Count;

                if ( gameCamera.mode == CameraMode.TOP )
                    div.lane.MoveTransform(length, Vector3.zero, Quaternion.identity, laneHolders[laneIndex]);
                // Move the hand
                div.hand.view.transform.Rotate(0,dir,0);
                div.hand.view.MoveTransform(length, Vector3.zero, Quaternion.identity, handHolders[laneIndex], Vector3.one);
                // move the division marker
                div.container.view.transform.Rotate(0,dir,0);
                div.container.view.MoveTransform(length,Vector3.zero, Quaternion.identity, divisionHolders[laneIndex]);
            }
            inGameUI.EnableDivisionPanel(false, zoomTime);
            yield return new WaitForSeconds(length);
            // Rearrange them on the list
            if ( dir < 0 )
            {
                var temp = game.divisions[0];
                game.divisions.RemoveAt(0);
                game.divisions.Add(temp);
            }
            else
            {
                var temp = game.divisions[game.divisions.Count - 1];
                game.divisions.Remove(temp);
                game.divisions.Insert(0, temp);
            }
            // Panel i shows division i + 1, because entry 0 is the active division.
            for ( int i = 0; i < game.divisions.Count - 1; i++ )
                inGameUI.divisionPanels[i].Division = game.divisions[i + 1];
            Division.activeDivision = game.divisions[0];

            times += dir;
        }
        rotatingDivisions = false;
        inGameUI.EnableDivisionPanel(true,0.3f);
    }

    /// <summary>
    /// Switches the camera to lane view and moves each lane, in game.orderedDivisions order, to its
    /// combat holder.
    /// </summary>
    void SetupDeploy(float time = 1)
    {
        gameCamera.SwitchMode(CameraMode.LANE);
        for ( int d = 0; d < game.orderedDivisions.Count; d++ )
        {
            var div = game.orderedDivisions[d];

            div.lane.MoveTransform(time, Vector3.zero, Quaternion.identity, combatHolders[d]);
            div.lane.ToggleDivisionPanel(true);

            inGameUI.LaneMode(true);
        }
    }

    #endregion



    /// <summary>
    /// With the browser open, this only closes it. Otherwise it toggles between top and lane views
    /// over 0.5 s and resets the camera cycle.
    /// </summary>
    public void SwitchViews()
    {
        if (browsingMode)
            EndBrowsing();
        else
        {
            gameCamera.cycleIndex = 0;
            if (gameCamera.mode == CameraMode.TOP)
                SetupDeploy(0.5f);
            else
                SetupBoard(0.5f);
        }
    }
    public void CycleView()
    {
        gameCamera.CycleView();
    }

    /// <summary>
    /// A card already pinned is ignored. A new card is revealed, made interactable and laid out
    /// with the others.
    /// </summary>
    void AddHighlightedHiveCard(Card enemy)
    {
        if (highlightedHiveCards.Contains(enemy))
            return;
        enemy.revealed = true;
        enemy.view.interactable = true;
        highlightedHiveCards.Add(enemy);
        UpdateHighlightedHiveCardsPosition();
    }

    /// <summary>
    /// Cards line up leftward from 90% of the screen width at 31% of its height, each 0.1 nearer
    /// the camera. Spacing is 15% of the width scaled by the ratio: 1920x1080 gives x = 1728 then
    /// 1440, while 4:3 raises the spacing to 20%. Points are moved into camera space and the cards
    /// are parented to the camera at 2/3 scale.
    /// </summary>
    void UpdateHighlightedHiveCardsPosition()
    {
        var cam = instance.gameCamera;
        var p = new Vector3();

        var ratios = (16f / 9f) / ((float)Screen.width / (float)Screen.height); // Account for TV Ratio

        for (int i = 0; i < highlightedHiveCards.Count; i++)
        {
            p.z = 133.33334f - i * 0.1f;
            p.x = Screen.width * (0.9f - i * 0.15f * ratios);
            p.y = Screen.height * 0.31f;
            Vector3 w = cam.GetComponent<Camera>().ScreenToWorldPoint(p);

            w = cam.transform.InverseTransformPoint(w);
            Quaternion r = Quaternion.Euler(-90, 0, 0);
            highlightedHiveCards[i].view.MoveTransform(0.6f, w, r, cam.transform, Vector3.one * 2/3f);
        }
    }

    public void Notify(Notification n, object data)
    {
        switch (n)
        {
            case Notification.PHASE_STARTED:
                // From round 10 on, phase notifications are ignored.
                if (Game.round > 9)
                {
                    return;
                }
                GamePhase gp = (GamePhase)data;
                // Solo games, except tutorials, autosave at the start of every phase other than
                // wrap-up, acquire and game start. A failed save is only logged.
                if (!(Game.instance is TutorialGame) && Game.soloPlay && gp != GamePhase.WRAP_UP && gp != GamePhase.ACQUIRE && gp != GamePhase.GAME_START)
                {
                    try
                    {
                        Game.instance.currentPhaseState = new Game.GameState(Game.instance);
                        XenoShyftApp.instance.SaveGame(Game.instance.currentPhaseState);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if ( gp == GamePhase.ACQUIRE )
                {
                    SetupBoard(1f);
                    // Rounds 4 and 7 play the new-wave clip instead of the acquire clip.
                    if (Game.round == 4 || Game.round == 7)
                        SoundManager.PlayVO(newWaveAudio);
                    else
                        SoundManager.PlayVO(acquireAudio);
                }
                if ( gp == GamePhase.DEPLOY )
                {
                    SoundManager.PlayVO(deployAudio);
                    SetupDeploy();
                    // Undo is cleared at the start of deploy and of combat, so nothing from an
                    // earlier phase can be undone.
                    ClearUndo();
                }
                if ( gp == GamePhase.COMBAT )
                {
                    SoundManager.PlayVO(combatAudio);
                    SetupDeploy();
                    ClearUndo();
                }
                // Wrap-up closes the close-up and readies automatically when there is nothing to
                // discard: the active hand in multiplayer, or every hand in solo play.
                if ( gp == GamePhase.WRAP_UP )
                {
                    OrderDivisions();
                    EndCombatView();
                    if ( !Game.soloPlay )
                    {
                        if ( activeDivision.hand.Count == 0 )
                            Player.Ready = true;
                    }
                    else
                    {
                        bool everyoneDone = true;
                        foreach ( var d in game.divisions )
                        {
                            if ( d.hand.Count > 0 )
                            {
                                everyoneDone = false;
                                break;
                            }
                        }
                        if ( everyoneDone )
                            Player.Ready = true;
                    }
                }

                // Game start and draw ready the player automatically, unless an ability is
                // targeting or queued abilities remain other than a single MilitiaSpawn.
                if ( gp == GamePhase.GAME_START || gp == GamePhase.DRAW )
                {
                    if (!targetingAbility)
                    {
                        if ( triggeredAbilities.Count < 1 || (triggeredAbilities.Count == 1 && triggeredAbilities[0] is MilitiaSpawn) )
                        {
                            Player.Ready = true;
                        }
                    }
                }
                break;
            case Notification.COMBAT_PHASE_STARTED:
                CombatPhase cp = (CombatPhase)data;
                // The fight step readies the player automatically, and advancement closes the
                // close-up.
                if ( cp == CombatPhase.FIGHT )
                    Player.Ready = true;
                if ( cp == CombatPhase.ADVANCEMENT )
                    EndCombatView();
                break;
            case Notification.ABILITY_PLAYED:
                {
                    // The data is [card PhotonView, ability index]. The cast animation runs in a
                    // coroutine.
                    object[] ppData = (object[])data;
                    var c = (ppData[0] as PhotonView).GetComponent<Card>();
                    StartCoroutine(CardIsCasting(c, (int)ppData[1]));
                }
                break;
            case Notification.ABILITY_CANCELED:
                CardView.EndCastingAnimations();
                break;
            case Notification.ABILITY_TRIGGERED:
                {
                    object[] triggeredData = (object[])data;
                    // Only abilities of the local division's cards, or of any card in solo play,
                    // are queued. Targeted abilities of equipment worn by a non-division card are
                    // skipped, as are cards whose previous container is a hive container.
                    // Abilities that need targets or an option un-ready the player.
                    var card = (triggeredData[0] as PhotonView).GetComponent<Card>();
                    if (card.Owner == activeDivision || Game.soloPlay)
                    {
                        var ability = card.triggeredAbilities[(int)triggeredData[1]];
                        // If it's an item, but isn't in our hand, then we don't play it, unless it's of a "global effect"
                        if ( card.type == CardType.ITEM && ability.numTargets != 0)
                        {
                            var item = card as ItemCard;
                            if ( item.IsEquipment && item.equipee && item.equipee.type != CardType.DIVISION )
                                break;
                        }
                        // If we just played this card, don't resolve it
                        if ( ( card.previousContainer as HiveContainer) != null )
                            break;

                        Debug.LogFormat("My ability '{0}' triggered, adding to triggereds", ability.name);
                        triggeredAbilities.Add(ability);
                        if (ability.numTargets != 0 || ability.optionalResolution)
                            Player.Ready = false;
                    }
                }
                break;
            case Notification.GAME_OVER:
            case Notification.VICTORY:
                {
                    // Counts the game, deletes the solo save, and shows the victory or defeat
                    // dialog with matching stats and analytics. The canvas plane distance is
                    // changed while this object is briefly inactive.
                    AchievementManager.IncrementStat("TotalGames");
                    Debug.Log("Notification Game OVER received");
                    if (Game.soloPlay)
                        XenoShyftApp.instance.DeleteSaveFile();
                    victoryBox = Resources.Load<VictoryDialog>("UI/VictoryDialog");

                    gameObject.SetActive(false);
                    inGameUI.canvas.planeDistance = 50;
                    gameObject.SetActive(true);
                    victoryBox = Instantiate(victoryBox);
                    
                    bool victory = n == Notification.VICTORY;
                    victoryBox.SetVictory(victory);

                    if (victory)
                        AchievementManager.IncrementStat("Victories");
                    else
                        AchievementManager.IncrementStat("Losses");

                    if (victory)
                        UnityEngine.Analytics.Analytics.CustomEvent("victory", new Dictionary<string, object> { { "hp", Game.baseHP }, { "divisionCount", Game.instance.divisions.Count } });
                    else
                        UnityEngine.Analytics.Analytics.CustomEvent("defeat", new Dictionary<string, object> { { "round", Game.round }, { "divisionCount", Game.instance.divisions.Count } });
                }
                break;
            case Notification.DIVISION_REMOVED:
                {
                    // Reordering also rebuilds the combat holders for the new division count.
                    OrderDivisions();
                    inGameUI.InitDivisionPanels();
                }
                break;
            // The data is an array whose first entry is the hive card's PhotonView. Pinning the
            // card also closes the close-up.
            case Notification.HIVE_CARD_HIGHLIGHTED:
                {
                    var objs = (object[])data;
                    var c = (objs[0] as PhotonView).GetComponent<Card>();
                    AddHighlightedHiveCard(c);
                    EndCombatView();
                }
                break;
            case Notification.CARD_BURNED:
                {
                    // A burned card that was pinned is removed, and the rest close up.
                    var card = (data as PhotonView).GetComponent<Card>();
                    if (highlightedHiveCards.Contains(card))
                    {
                        highlightedHiveCards.Remove(card);
                        UpdateHighlightedHiveCardsPosition();
                    }
                }
                break;
            #region Drag and Drop related code
            case Notification.CARD_ACQUIRED:
                {
                    // The data holds the PhotonView ids of the card and of the acquiring division.
                    // A pending entry moves onto the undo stack; without one, a new entry is built
                    // from the card's previous container. The card then settles into that
                    // division's hand view.
                    var objs = (object[])data;

                    var card = PhotonView.Find((int)objs[0]).GetComponent<NortecCard>();
                    var div = PhotonView.Find((int)objs[1]).GetComponent<Division>();

                    int index = pendingCards.FindIndex(u => u.card == card);
                    if ( index >= 0 )
                    {
                        acquiredCards.Add(pendingCards[index]);
                        pendingCards.RemoveAt(index);
                    }
                    else
                        acquiredCards.Add(new UndoData(card, card.previousContainer));

                    card.view.StopDragging(div.hand.view);
                }
                break;
            case Notification.CARD_ACQUIRE_CANCELED:
                {
                    // Puts the card back from the active hand into its origin and removes it from
                    // both the undo and pending lists.
                    var objs = (object[])data;
                    var card = PhotonView.Find((int)objs[0]).GetComponent<NortecCard>();
                    var origin = PhotonView.Find((int)objs[1]).GetComponent<CardContainer>();
                    activeDivision.hand.RemoveCard(card);
                    origin.AddCard(card);

                    int index = acquiredCards.FindIndex(u => u.card == card);
                    if (index >= 0)
                        acquiredCards.RemoveAt(index);
                    index = pendingCards.FindIndex(u => u.card == card);
                    if (index >= 0)
                        pendingCards.RemoveAt(index);
                }
                break;
            case Notification.CARD_PLAYED:
                {
                    // Hive cards are ignored. Otherwise the card becomes interactable again and
                    // its pending entry is dropped.
                    var c = ( data as PhotonView ).GetComponent<Card>();
                    if ( c.type == CardType.HIVE )
                        break;
                    
                    c.view.interactable = true;
                    int index = pendingCards.FindIndex(undo => undo.card == c);
                    if ( index >= 0 )
                        pendingCards.RemoveAt(index);

                    // An item with an alternate card records the alternate in the undo entry.
                    if (c.alternateCard && c.type == CardType.ITEM)
                        c = c.alternateCard;
                    
                    var prevContainer = c.previousContainer;
                    // Only plays out of a hand controlled by the local player become undoable. A
                    // Med Bot played from a Med Bay hand from wave 2 on clears both undo stacks.
                    if (prevContainer.type == ContainerType.HAND)
                    {
                        var hand = prevContainer as HandContainer;
                        if ( hand.owner.controller == Player.localPlayer )
                            deployedCards.Add(new UndoData(c, c.previousContainer));
                        if ( (c.id == CardID.MED_BOT || c.id == CardID.EX_MED_BOT ) && Game.wave >= 2 && hand.owner.id == CardID.MED_BAY)
                            ClearUndo();
                    }
                }
                break;
            case Notification.CARD_PLAY_CANCELED:
                {
                    // The card becomes interactable again, its pending entry is dropped, and it
                    // returns to its container.
                    var c = (data as PhotonView).GetComponent<NortecCard>();
                    c.view.interactable = true;
                    int index = pendingCards.FindIndex(undo => undo.card == c);
                    if ( index >= 0 )
                        pendingCards.RemoveAt(index);

                    c.view.MoveToContainer();
                }
                break;
            #endregion
        }
    }

    IEnumerator CardIsCasting(Card c, int abilityIndex)
    {
        // Triggered abilities without targets skip the cast animation. A hive card, or an index of
        // -1, bypasses this check.
        if ( abilityIndex != -1 && c.type != CardType.HIVE )
        {
            var ta = c.triggeredAbilities[abilityIndex] as TriggeredAbility;
            if ( ta != null && ta.numTargets == 0 )
                yield break;
        }

        if (combatMode)
            EndCombatView();

        // Waits for the cast animation plus 0.5 s, then ends the casting visuals for this card.
        yield return c.view.StartCoroutine(c.view.ClientCastAnimation());
        yield return new WaitForSeconds(0.5f);
        CardView.EndCastingAnimations(c.view);
    }

    /// <summary>
    /// The phase rules below only matter when the player is ready or force is false, because a
    /// non-ready player with force always ends up enabled. For example, during FIGHT a ready player
    /// with no targeting ability is disabled, and an unready one is enabled. The result also drives
    /// the UI controls.
    /// </summary>
    public bool ControlEnabled(bool force = true)
    {
        bool enabled = force;
        switch ( Game.currentPhase )
        {
            case GamePhase.PRE_GAME:
                enabled = false;
                break;
            case GamePhase.DRAW:
                if (!targetingAbility && triggeredAbilities.Count < 1)
                    enabled = false;
                break;
            case GamePhase.ACQUIRE:
                if (pendingCards.Count > 0)
                    enabled = false;
                break;
            case GamePhase.GAME_START:
                if (!targetingAbility && triggeredAbilities.Count < 1)
                    enabled = false;
                break;
            case GamePhase.COMBAT:
                switch (Game.combatPhase)
                {
                    case CombatPhase.ADVANCEMENT:
                    case CombatPhase.WRAP_UP:
                        enabled = false;
                        break;
                    case CombatPhase.FIGHT:
                        if (!targetingAbility && Player.Ready)
                            enabled = false;
                        break;
                }
                break;
            default:
                break;
        }
        if ( !Player.Ready && force )
            enabled = true;
        inGameUI.EnableControls(enabled);
        return enabled;
    }

    private void RearrangeCombatHolders()
    {
        // Each holder is rebuilt at its lane slot, and its current children are moved onto the new
        // object.
        for ( int i = 0; i < combatHolders.Length; i++ )
        {
            // Remember combat holder's children
            List<Transform> children = new List<Transform>();
            if ( combatHolders[i] )
            {
                for ( int c = 0; c < combatHolders[i].childCount; c++ )
                {
                    var child = combatHolders[i].GetChild(c);
                    child.parent = null;
                    children.Add(child);
                }
                Destroy(combatHolders[i].gameObject);
            }
            // Create a new one
            combatHolders[i] = new GameObject("CombatHolder"+i).transform;
            foreach ( var child in children )
            {
                child.parent = combatHolders[i];
                child.localPosition = Vector3.zero;
            }
            // Move the combat holder to its place, considering empty spots
            combatHolders[i].parent = transform;
            combatHolders[i].position = combatLaneHolders[i].position;
        }
        // With fewer divisions, the holders are re-centred. One division uses the middle slot. Two
        // divisions sit at the midpoints of slots 0–1 and 1–2.
        switch ( game.divisions.Count )
        {
            case 1:     // Second Lane
                combatHolders[0].position = combatLaneHolders[1].position;
                break;

            case 2:     // First and Third Lane
                combatHolders[0].position = ( combatLaneHolders[0].position + combatLaneHolders[1].position ) / 2;
                combatHolders[1].position = ( combatLaneHolders[1].position + combatLaneHolders[2].position ) / 2;
                break;
            default:
                break;
        }

        // Each GRAFTING or PSYCHOGENICS expansion pushes holder i back by 15 × (i + 1). For
        // example, both expansions put holder 1 back by 60. The lane camera's minZ is also widened
        // to -610.
        int contaminates = 0;
        foreach ( var exp in Game.instance.Expansions)
        {
            if ( exp.id == ExpansionID.GRAFTING || exp.id == ExpansionID.PSYCHOGENICS )
                contaminates++;
        }
        if ( contaminates > 0 )
        {
            for ( int i = 0; i < game.divisions.Count; i++ )
            {
                combatHolders[i].position += Vector3.back * contaminates * (i+1) * 15;
            }
            foreach ( var bounds in gameCamera.bounds )
                if (bounds.mode == CameraMode.LANE)
                    bounds.bounds.minZ = -610;
        }
    }

    
    void OnDestroy()
    {
        // Removes the registrations made in Awake.
        NotificationCenter.RemoveListener(this);
    }


    #region Disconnection handling
    /// <summary>
    /// Photon callback: shows an error dialog naming the player who left.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer oldPlayer)
    {
        var dialog = Resources.Load<DialogBox>("UI/DialogBox");
        dialog = Instantiate(dialog);
        dialog.title.text = "ERROR";
        dialog.title.color = Color.red;
        int newDivisionCount = game.divisions.Count;
        if ( !PhotonNetwork.isMasterClient )
            newDivisionCount++;
        dialog.text.text = "Player " + oldPlayer.name + " disconnected.\nTheir Division and lane will be destroyed, the base will suffer damage proportional to the number of players.";
        dialog.Click += (DialogBox dialogBox, Button buttonClicked) =>
        {
            dialogBox.Dismiss();
        };
    }

    /// <summary>
    /// Set just before a deliberate LeaveRoom, so OnLeftRoom does not show the disconnect error.
    /// </summary>
    bool quitting = false;
    /// <summary>
    /// Photon callback. An unexpected leave shows an error dialog whose button returns to scene 0.
    /// </summary>
    void OnLeftRoom()
    {
        if ( quitting )
            return;
        var dialog = Resources.Load<DialogBox>("UI/DialogBox");
        dialog = Instantiate(dialog);
        dialog.title.text = "ERROR";
        dialog.title.color = Color.red;
        dialog.text.text = "You have been disconnected, please check your internet connection and try again.";
        dialog.Click += (DialogBox dialogBox, Button buttonClicked) =>
        {
            dialogBox.Dismiss();
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        };
    }

    public static void Quit()
    {
        // The second button (CONFIRM) quits.
        DialogBox.ShowDialog(new string[] { "CANCEL", "CONFIRM" }, "WARNING", instance.HandleQuit, Color.red, "Are you sure you want to quit?");
    }

    /// <summary>
    /// After confirmation, solo play asks whether to delete the save, and the save is deleted only
    /// on YES. Either answer then leaves the room and loads scene 0. Multiplayer leaves at once.
    /// </summary>
    void HandleQuit(DialogBox dialogBox, Button buttonClicked)
    {
        dialogBox.Dismiss();
        if ( dialogBox.buttons.IndexOf(buttonClicked) == 1 )
        {
            // Check if we're in the middle of a single match
            if ( Game.soloPlay )
            {
                DialogBox.ShowDialog(new string[] { "NO", "YES" }, "WARNING", (DialogBox box, Button button) =>
                {
                    box.Dismiss();
                    if ( box.buttons.IndexOf(button) == 1 )
                        XenoShyftApp.instance.DeleteSaveFile();
                    instance.quitting = true;
                    PhotonNetwork.LeaveRoom();
                    UnityEngine.SceneManagement.SceneManager.LoadScene(0);
                }, Color.yellow, "Would you like to delete this save game?");
            }
            else
            {
                instance.quitting = true;
                PhotonNetwork.LeaveRoom();
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            }
        }
    }
    #endregion
}
