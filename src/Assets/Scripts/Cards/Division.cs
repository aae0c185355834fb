/*
 * Represents a player's division as a card that owns a deck, a hand, a lane and a container
 * holding itself, along with a xenosathem count, a draw debuff and division-level abilities.
 * SetupGame runs on one client and network-instantiates the lane, hand view and container, then
 * fills the deck with starting cards. It then RPCs all clients to wire those references
 * (RPC_SetData) and to register listeners and abilities (LocalSetup), in that order. DivisionState
 * snapshots these fields so LoadState can restore them and Equals can compare two snapshots. The
 * Xenosathem and DrawDebuff setters broadcast their values through RPCs.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;
using System.Linq;

//10/4/16 division network state
public class Division : Card {

    [System.Serializable]
    public class DivisionState : System.IEquatable<DivisionState> {
        public CardID id;
        public CardContainer.State deck;
        public CardContainer.State hand;
        public DivisionLane.State lane;
        public int xenosathem;
        public int drawDebuff;
        public Ability.State[] activeAbilities;
        public Ability.State[] triggeredAbilities;
        public Ability.State activeAbility;
        public DivisionState(Division d)
        {
            this.id = d.id;
            this.deck = new CardContainer.State(d.deck);
            this.hand = new CardContainer.State(d.hand);
            this.lane = new DivisionLane.State(d.lane);
            this.xenosathem = d.xenosathem;
            this.drawDebuff = d.drawDebuff;
            // activeAbilities is an array and triggeredAbilities is a list; both are copied index
            // by index so LoadAbilitiesState can restore them by position.
            activeAbilities = new Ability.State[d.activeAbilities.Length];
            for (int i = 0; i < activeAbilities.Length; ++i)
            {
                activeAbilities[i] = new Ability.State(d.activeAbilities[i]);
            }
            triggeredAbilities = new Ability.State[d.triggeredAbilities.Count];
            for (int i = 0; i < triggeredAbilities.Length; ++i)
            {
                triggeredAbilities[i] = new Ability.State(d.triggeredAbilities[i]);
            }
            // activeAbility stays null when the division has none; Equals and LoadAbilitiesState
            // both treat null as absent.
            if (d.activeAbility)
            {
                this.activeAbility = new Ability.State(d.activeAbility);
            }
        }

        public bool Equals(DivisionState other)
        {
            if (other == null) return false;
            if (this.id != other.id)
                return false;
            if (this.xenosathem != other.xenosathem || this.drawDebuff != other.drawDebuff)
                return false;
            // SequenceEqual compares the elements with Ability.State's default equality comparer.
            if (!activeAbilities.SequenceEqual(other.activeAbilities))
            {
                // Each failing branch logs which part differed before returning false, which
                // pinpoints the mismatch between two snapshots.
                Debug.LogError("activeAbilities");
                return false;
            }
  
            if (!triggeredAbilities.EqualEnumerables(other.triggeredAbilities))
            {
                Debug.LogError("triggeredAbilities "+this.id);
                return false;
            }
            // A null activeAbility matches only a null counterpart; otherwise the comparison
            // defers to Ability.State.Equals.
            if (activeAbility == null ? other.activeAbility != null : !activeAbility.Equals(other.activeAbility))
            {
                Debug.LogError("activeAbility");
                return false;
            }
            if (!this.deck.Equals(other.deck))
            {
                Debug.LogError("deck");
                return false;
            }
            if (!this.hand.Equals(other.hand))
            {
                Debug.LogError("hand");
                return false;
            }
            if (!this.lane.Equals(other.lane))
            {
                Debug.LogError("lane");
                return false;
            }
            return true;
        }

        
    }

    //END 10/4/16 division network state

    public Sprite squareIcon;
    public Sprite smallArt;
    public CardID[] startingCards;

    public Player controller; // player who controls the division

    public CardContainer deck;

    public CardContainer hand;
    public CardContainer divisionContainer;
    public DivisionLane lane;
    protected int xenosathem = 0;
    protected int drawDebuff = 0; // used for planetary

    public static Division activeDivision; // the division owned by you


    public Ability[] activeAbilities;

    //10/4/16 division network state
    public void LoadState(DivisionState s)
    {
        // Containers are loaded here with true and then loaded again with false inside
        // LoadAbilitiesState, so each container goes through both passes.
        deck.LoadState(s.deck, true);
        hand.LoadState(s.hand, true);
        lane.LoadState(s.lane, true);
        // ReassignOwner is called after every lane load.
        lane.ReassignOwner();
        this.xenosathem = s.xenosathem;
        this.drawDebuff = s.drawDebuff;
        LoadAbilitiesState(s);
    }

    public void LoadAbilitiesState(DivisionState s)
    {
        deck.LoadState(s.deck, false);
        hand.LoadState(s.hand, false);
        lane.LoadState(s.lane, false);
        lane.ReassignOwner();
        // Abilities are restored by position; null slots and indexes beyond the snapshot's length
        // are left untouched.
        for (int i = 0; i < activeAbilities.Length; ++i)
        {
            if (activeAbilities[i] && s.activeAbilities.Length > i)
            {
                activeAbilities[i].LoadState(s.activeAbilities[i]);
            }
        }
        // If the snapshot has fewer triggered abilities than this division, the remaining ones
        // keep their current state.
        for (int i = 0; i < triggeredAbilities.Count; ++i)
        {
            if (s.triggeredAbilities != null && s.triggeredAbilities.Length > i)
            {
                triggeredAbilities[i].LoadState(s.triggeredAbilities[i]);
            }
        }
        // Restored only when both the live ability and the snapshot exist.
        if (activeAbility != null && s.activeAbility != null)
        {
            activeAbility.LoadState(s.activeAbility);
        }
    }
    //END 10/4/16 division network state

    protected override void Awake() {
        // Without a view, this loads the DivisionView prefab, clones it, parents this card under
        // it at the local origin and links view.Card back to this division.
        if (!view) {
            GameObject go = (GameObject)Resources.Load("DivisionView");
            go = (GameObject)MonoBehaviour.Instantiate(go);
            go.name = name + "_CardView";
            this.view = go.GetComponent<CardView>();
            view.transform.position = transform.position;
            transform.parent = view.transform;
            transform.localPosition = Vector3.zero;
            view.Card = this;
        }
    }

    protected override void OnPhotonInstantiate() {
        base.OnPhotonInstantiate();
        // instantiationData[0] is used as an index into Game.instance.players; activeDivision is
        // set only on the client that controls this division.
        controller = Game.instance.players[(int)photonView.instantiationData[0]];
        if (controller && controller.IsMe) {
            Division.activeDivision = this;
        }
        Game.AddDivision(this);
    }

	public void SetupGame(bool addStartingCards = true){
        GameObject go = PhotonNetwork.InstantiateSceneObject("Board/DivisionLane", Vector3.zero, Quaternion.identity, 0, null);
        DivisionLane l = go.GetComponent<DivisionLane>();
        l.Division = this;
        CardContainer deckStack = l.deck;
        deckStack.owner = this;
        if (addStartingCards) {
            // The starting deck holds 6 XENOSATHEM and 4 MILITIA cards, 10 in total, all tagged
            // wave 1 and shuffled once.
            for (int i = 0; i < 6; ++i) {
                go = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.XENOSATHEM), Vector3.zero, Quaternion.identity, 0, null);
                Card c = go.GetComponent<Card>();
                deckStack.AddCard(c);
                c.wave = 1;
            }
            for (int i = 0; i < 4; ++i) {
                go = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.MILITIA), Vector3.zero, Quaternion.identity, 0, null);
                Card c = go.GetComponent<Card>();
                c.wave = 1;
                deckStack.AddCard(c);
            }
            deckStack.Shuffle(false);
        }

        go = PhotonNetwork.InstantiateSceneObject("Board/HandView", Vector3.zero, Quaternion.identity, 0, null);
        HandView h = go.GetComponent<HandView>();

        go = PhotonNetwork.InstantiateSceneObject("Board/DivisionContainerView", Vector3.zero, Quaternion.identity, 0, null);
        PhotonView divisionContainer = go.GetComponent<PhotonView>();
        // The division card itself goes into the new container view's container.
        divisionContainer.GetComponent<CardContainerView>().Container.AddCard(this);

        // Sends photon view IDs rather than objects; each client resolves them with
        // PhotonView.Find in RPC_SetData. This RPC is sent before LocalSetup.
        photonView.RPC("RPC_SetData", PhotonTargets.All, l.photonView.viewID, h.Container.photonView.viewID, divisionContainer.viewID);
		photonView.RPC ("LocalSetup", PhotonTargets.All);
	}
	[PunRPC] void LocalSetup(){
		// A division is its own owner.
		owner = this;
		RegisterListeners ();
        InitAbilities();
	}

    protected override void InitAbilities()
    {
        base.InitAbilities();
        for (int i = 0; i < activeAbilities.Length; ++i)
        {
            if (activeAbilities[i])
            {
                // Each non-null slot is replaced by a clone parented to this division, so every
                // division gets its own ability instances; null slots are skipped.
                activeAbilities[i] = (Ability)Instantiate(activeAbilities[i]);
                activeAbilities[i].card = this;
                activeAbilities[i].transform.parent = transform;
                activeAbilities[i].transform.localPosition = Vector3.zero;
            }
        }
    }

    public void DrawCard() {
        // An empty deck gets one Shuffle(true); if it is still empty, a warning is logged and
        // nothing is drawn.
        if (!deck.TopCard)
            deck.Shuffle(true);
        if (deck.TopCard) {
            hand.AddCard(deck.TopCard);
        }
        else {
            Debug.LogWarning("Empty deck for " + this);
        }
    }

    public void DrawTo6() {
        // For example, a hand of 2 with a debuff of 1 draws 3 cards; a zero or negative result
        // draws nothing. The debuff is then cleared locally, not through the RPC setter.
        int drawDown = 6 - hand.cards.Count - drawDebuff;
        for (int i = 0; i < drawDown; ++i) {
            DrawCard();
        }
        this.drawDebuff = 0;
    }

    public override void PlayAbility(Ability a, int optionalParameter)
    {
        // Targets travel as view IDs. An ability found in activeAbilities is played through
        // RPC_PlayDivisionAbility by its index; any other ability falls back to the base version.
        List<int> targetIDs = new List<int>();
        if (a.targets != null)
        {
            foreach (Card c in a.targets)
            {
                targetIDs.Add(c.photonView.viewID);
            }
        }
        int abilityID = IndexOfAbility(a);
        if (abilityID == -1)// just play the normal version
        {
            base.PlayAbility(a, optionalParameter);
        }
        else// call toe division ability version
        {
            // The notification carries triggeredAbilities.IndexOf(a), which is -1 when a is not in
            // that list.
            NotificationCenter.NetAnnounce(Notification.ABILITY_PLAYED, this, triggeredAbilities.IndexOf(a));
            photonView.RPC("RPC_PlayDivisionAbility",
                PhotonTargets.All,
                new object[] 
                { 
                    targetIDs.ToArray(),
                    abilityID, 
                    optionalParameter 
                });
        }
    }

    /// <summary>
    /// Linear search by reference; returns -1 when the ability isn't one of activeAbilities.
    /// </summary>
    public int IndexOfAbility(Ability a)
    {
        int index = -1;
        for (int i = 0; i < activeAbilities.Length; ++i)
        {
            if (activeAbilities[i] == a)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    [PunRPC]
    public virtual void RPC_PlayDivisionAbility(int[] targetIDs, int abilityIndex, int optionalParameter)
    {
        List<Card> targets = new List<Card>();
        foreach (int t in targetIDs)
        {
            // Every target ID must resolve with PhotonView.Find; abilityIndex indexes
            // activeAbilities directly.
            targets.Add(PhotonView.Find(t).gameObject.GetComponent<Card>());
        }
        Ability a = activeAbilities[abilityIndex];

        // With no targets, Resolve receives null rather than an empty array.
        if (targets.Count == 0)
            a.Resolve(null, optionalParameter);
        else
            a.Resolve(targets.ToArray(), optionalParameter);
    }


    /// <summary>
    /// From wave 2, every three XENOSATHEM in the trash are burned and the top card of
    /// troopDecks[1] goes to deck.Trash. From wave 3, every two XENOSATHEM3 are traded the same way
    /// for troopDecks[2].
    /// </summary>
    public void TradeXenosathem() {
        // do trade for white starting xenosahtem
        List<Card> xenos = new List<Card>();
        if (Game.wave > 1) {
            foreach (Card c in deck.trash) {
                if (c.id == CardID.XENOSATHEM) {
                    xenos.Add(c);
                }
            }
            // Equivalent to Count >= 3, with three cards removed per pass. For example, 7 cards
            // give 7→4→1, so there are two trades and one card is left.
            while (xenos.Count / 3.0f >= 1.0f) {
                Card c = xenos[0];
                xenos.RemoveAt(0);
                c.Burn();
                c = xenos[0];
                xenos.RemoveAt(0);
                c.Burn();
                c = xenos[0];
                xenos.RemoveAt(0);
                c.Burn();
                deck.Trash(Game.troopDecks[1].TopCard);
            }
        }

        // if wave 3, trade yellow as well
        if (Game.wave > 2) {
            // The list is reused for the yellow trade, so it is cleared first.
            xenos.Clear();
            foreach (Card c in deck.trash) {
                if (c.id == CardID.XENOSATHEM3) {
                    xenos.Add(c);
                }
            }

            while (xenos.Count / 2.0f >= 1.0f) {
                Card c = xenos[0];
                xenos.RemoveAt(0);
                c.Burn();
                c = xenos[0];
                xenos.RemoveAt(0);
                c.Burn();
                deck.Trash(Game.troopDecks[2].TopCard);
            }
        }

    }

    /// <summary>
    /// A division is never playable as a card.
    /// </summary>
    public override bool CanPlay {
        get {
            return false;
        }
    }

    protected override void RefreshAbilities() {
        base.RefreshAbilities();
        // Besides the base refresh, resets usesThisRound on each non-null active ability.
        foreach (Ability a in activeAbilities) {
            if (!a) continue;
            a.usesThisRound = 0;
        }
    }

    [PunRPC] void RPC_SetData(int laneID, int handID, int divisionContainerID) {
        // Runs on all clients. The deck is the lane's own deck, and the hand is the CardContainer
        // on the hand object.
        DivisionLane l = PhotonView.Find(laneID).gameObject.GetComponent<DivisionLane>();
        this.lane = l;
        l.Division = this;
        this.deck = l.deck;
        deck.owner = this;

        this.hand = PhotonView.Find(handID).gameObject.GetComponent<CardContainer>();
        hand.owner = this;

        this.divisionContainer = PhotonView.Find(divisionContainerID).gameObject.GetComponent<CardContainerView>().Container;
    }

    /// <summary>
    /// Returns false when any division in the game shares this id, including this division once it
    /// is listed.
    /// </summary>
    public bool IsAvailable {
        get {
            foreach (Division d in Game.instance.divisions) {
                if (d.id == this.id) {
                    return false;
                }
            }
            return true;
        }
    }

    public int Xenosathem {
        get {
            return xenosathem;
        }
        set {
            // Sets the field locally, then the RPC sets it on every client.
            xenosathem = value;
            photonView.RPC("RPC_SetXenosathem", PhotonTargets.All, value);
        }
    }

    [PunRPC] void RPC_SetXenosathem(int xeno) {
        this.xenosathem = xeno;
    }

    public int DrawDebuff {
        get {
            return drawDebuff;
        }
        set {
            // Unlike Xenosathem, the field changes only inside RPC_SetDrawDebuff.
            photonView.RPC("RPC_SetDrawDebuff", PhotonTargets.All, value);
        }
    }

    [PunRPC]
    void RPC_SetDrawDebuff(int debuff) {
        drawDebuff = debuff;
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
        // Every client removes the division and destroys its controller; only the master announces
        // DIVISION_REMOVED, and not during PRE_GAME.
        if (controller == Player.PlayerFor(otherPlayer)) {
            Debug.Log("Division.OnPhotonPlayerDisconnected: " + otherPlayer);
            this.RemoveFromGame();
            controller.Destroy();
            if (Game.currentPhase != GamePhase.PRE_GAME && PhotonNetwork.isMasterClient) {
				NotificationCenter.NetAnnounce(Notification.DIVISION_REMOVED, null);
            }
        }
    }

    public override void RemoveFromGame() {
        Game.RemoveDivision(this);
        NotificationCenter.RemoveListener(this);

        // Unregistering from Game and from notifications happens on every client; network removal
        // of cards and objects happens only on the master.
        if (!PhotonNetwork.isMasterClient)
            return;

        if (deck) {
            // Drains the deck and then its trash, removing each card from the game.
            while (deck.Count > 0) {
                Card c = deck.TopCard;
                deck.RemoveCard(c);
                c.RemoveFromGame();
            }
            while (deck.trash.Count > 0) {
                Card c = deck.trash[0];
                deck.trash.Remove(c);
                c.RemoveFromGame();
            }
        }

        if (hand) {
            while (hand.Count > 0) {
                Card c = hand.TopCard;
                hand.RemoveCard(c);
                c.RemoveFromGame();
            }
            PhotonNetwork.Destroy(hand.photonView);
        }
        if (lane) {
            PhotonNetwork.Destroy(lane.photonView);
        }
        // Despawn goes to the view hierarchy if there is one, otherwise to this object's own
        // hierarchy.
        if (view) {
           view.BroadcastMessage("Despawn", SendMessageOptions.DontRequireReceiver);
        }
        else {
            BroadcastMessage("Despawn", SendMessageOptions.DontRequireReceiver);
        }
        if (divisionContainer) {
            PhotonNetwork.Destroy(divisionContainer.view.gameObject);
        }
        Debug.Log("Destroy " + this + " 's view");
        base.RemoveFromGame();
    }

	/// <summary>
	/// When isDivision is true, the index selects from activeAbilities, and out-of-range indexes
	/// return null.
	/// </summary>
	public override Ability GetAbility(int index, bool isDivision)
	{
		if (!isDivision) {
			return base.GetAbility (index, isDivision);
		}
		if (index >= 0 && index < activeAbilities.Length) {
			return activeAbilities[index];
		}
		return null;
	}
}
