/*
 * Defines a networked game card: its combat stats, its abilities, and the chain of event hooks
 * that fire during attacks, damage, death and reveal. Awake registers the card in the static list,
 * builds its visual CardView, instantiates its ability prefabs and, on the master client, spawns a
 * linked alternate card. Most changes to game state happen on the master client. They reach other
 * clients in two ways: RPCs, or the field stream in OnPhotonSerializeView. Combat runs from
 * ResolveCombat to Attack to TakeDamage. Death is checked in Notify at the end of each phase and
 * carried out by Die.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

[RequireComponent (typeof(PhotonView))]
public class Card : Photon.MonoBehaviour, IComparable<Card>, IEventListener
{
    /// <summary>
    /// When true, Awake stops once the view exists. Listeners, ability instances, the damage reset,
    /// attack prefab setup and alternate card spawning are all skipped.
    /// </summary>
    public static bool onlyInitView = false;

    public CardID id;
	//Used for Title bar, the main Image of the Card and the Card Information Menu
    [TextArea(1,2)]
	public string title;
	public CardType type;
    [TextArea(3, 10)]
	public string text;
    [TextArea(1, 3)]
    public string flavorText;

    public bool instant;
	public int cost;

	public int power;
	public int hp;

    public bool ignoresDmgPrevention;

	public int damage;
    protected int dmgPrevention;

    public int wave = 1;

    public int armorValue;

	public bool firstStriker;
	public bool trampler;


	/// <summary>
	/// Read by FirstStriking, incremented in ResolveCombat and reset to zero on ROUND_STARTED.
	/// </summary>
	public int combatsThisRound; // num combantants this player has had this fight round

	public bool fightsBackwards;

    public bool revealCanceled;

    public bool isBurned;

    public bool invulnerable;


	// FX and Abilties
    public AttackEffect attackPrefab;

	public Ability activeAbilityPrefab;
	public Ability activeAbility;

	public List<Ability> triggeredAbilities;

    /// <summary>
    /// Every live card, added in Awake and removed in OnDestroy.
    /// </summary>
    public static List<Card> cards = new List<Card>();

    /// <summary>
    /// CanEquip refuses an item that shares any of these traits with an item already equipped.
    /// Traits outside this list never block equipping.
    /// </summary>
    public static List<ItemTrait> collidingTraits = new List<ItemTrait>() {
        ItemTrait.ARMOR,ItemTrait.WEAPON,ItemTrait.GRAFT,
        ItemTrait.PSYCHOGENIC, ItemTrait.MEDICAL, ItemTrait.TECHNOLOGY
    };

    //I wanted to use events, but untiy doesn't support events in prefabs.
    //I'm forced to use delegates.
    public delegate bool ProcHandler(ProcCtx ctx);

    /// <summary>
    /// Handlers are invoked directly with a ProcCtx. The bool they return is ignored in this class.
    /// Equipped items add five of these events to the wearer through CopyEquipEvents.
    /// </summary>
    public event ProcHandler OnAttack;
    public event ProcHandler OnBeforeAttack;

    public event ProcHandler OnDeath;
    public event ProcHandler OnAfterDeath;

    public event ProcHandler OnBeforeTakeDamage;
    public event ProcHandler OnTakeDamage;

    public event ProcHandler OnReveal;
    public event ProcHandler OnBeforeReveal;

    public event ProcHandler OnKill;
    public event ProcHandler OnOverrun;

    public event ProcHandler OnAttackDamage;
    public event ProcHandler OnWillKill; //Overwhelmed/Break Engagement -  intend to kill!

    public CardView view;
    public CardContainer container;

    public CardContainer previousContainer;

    public Division owner;

    /// <summary>
    /// Appended to PathForID(id) to find the prefab of the linked alternate card, which the master
    /// spawns in Awake. An empty value means no alternate.
    /// </summary>
    public string alternateCardSufix;

    public Card alternateCard;

    public List<ItemCard> equipment;

    /// <summary>
    /// Restores damage and ability state from a snapshot. Abilities are matched by index, up to the
    /// shorter of the two lists. The id is not restored. The active ability is loaded only when
    /// both sides have one.
    /// </summary>
    public void LoadState(State s)
    {
        damage = s.damage;

        for (int i = 0; i < Mathf.Min(triggeredAbilities.Count, s.triggeredAbilities.Length); i++)
        {
            triggeredAbilities[i].LoadState(s.triggeredAbilities[i]);
        }

        if(activeAbility != null && s.activeAbility != null)
            activeAbility.LoadState(s.activeAbility);
    }

    /// <summary>
    /// Snapshot of the card's id, damage and ability state, used by LoadState and compared with
    /// Equals.
    /// </summary>
    [System.Serializable]
    public class State : IEquatable<State>
    {
        public CardID id;
        public int damage;
        public Ability.State[] triggeredAbilities;
        public Ability.State activeAbility;

        /// <summary>
        /// The card's triggeredAbilities list must be non-null. activeAbility stays null when the
        /// card has none.
        /// </summary>
        public State(Card c)
        {
            id = c.id;
            damage = c.damage;
            triggeredAbilities = new Ability.State[c.triggeredAbilities.Count];
            for (int i = 0; i < c.triggeredAbilities.Count; i++)
            {
                triggeredAbilities[i] = new Ability.State(c.triggeredAbilities[i]);
            }

            if (c.activeAbility)
                activeAbility = new Ability.State(c.activeAbility);
        }

        /// <summary>
        /// Ability mismatches are logged as errors before returning false. A missing local active
        /// ability still counts as equal when the other side's has zero uses this game and this
        /// round.
        /// </summary>
        public bool Equals(State other)
        {
            if (other == null)
                return false;

            if (id != other.id)
                return false;
            if (damage != other.damage)
                return false;
            if(activeAbility != null && !activeAbility.Equals(other.activeAbility)
                || activeAbility == null && other.activeAbility!=null 
                && (other.activeAbility.usesThisGame != 0 || other.activeAbility.usesThisRound != 0))
            {
                Debug.LogError("activeAbility, " + activeAbility + ", " + other.activeAbility);
                return false;
            }

            // SequenceEqual compares element by element with Ability.State equality, so order and
            // length must match.
            if (! triggeredAbilities.SequenceEqual(other.triggeredAbilities))
            {
                Debug.LogError("triggeredAbilities");
                return false;
            }

            return true;
        }
    }



	/// <summary>
	/// The order matters. The card is registered first, and the view is created before the
	/// onlyInitView early exit, so even view-only cards get one. Abilities are instantiated only
	/// after listeners are registered.
	/// </summary>
	protected virtual void Awake()
	{
        cards.Add(this);
        if(!view)
            InitView();
        if (onlyInitView)
            return;
        RegisterListeners();
        InitAbilities();

		damage = 0;

		if (attackPrefab)
        {
            attackPrefab.Initialize();
        }

        // The master spawns the alternate card and links the pair on all clients. This card
        // receives disable=true, which hides the alternate's view. The alternate receives
        // disable=false, so this card stays visible.
        if (PhotonNetwork.isMasterClient && !string.IsNullOrEmpty(alternateCardSufix))
        {
            
            var cardgo = PhotonNetwork.InstantiateSceneObject(PathForID(id) + alternateCardSufix, Vector3.zero, Quaternion.identity, 0,null);
            var cardAltView = cardgo.GetComponent<PhotonView>();
            this.photonView.RPC("RPC_SetAlternateCard", PhotonTargets.All, cardAltView.viewID, true);
            cardAltView.RPC("RPC_SetAlternateCard", PhotonTargets.All, this.photonView.viewID, false);
        }
    }

    /// <summary>
    /// Swaps this card for its linked alternate. The alternate's view is shown at this view's
    /// position, rotation and scale, and this view is hidden and unparented. The alternate also
    /// inherits previousContainer.
    /// </summary>
    public void AlternateCard()
    {
        if (!alternateCard)
            return;

        alternateCard.view.gameObject.SetActive(true);
        this.view.gameObject.SetActive(false);

        var ourTransform = this.view.transform;
        var altTransform = alternateCard.view.transform;

        altTransform.position = ourTransform.position;
        altTransform.rotation = ourTransform.rotation;
        altTransform.localScale = ourTransform.localScale;
        ourTransform.parent = null;
        alternateCard.previousContainer = this.previousContainer;

        //we don't do anything if we aren't MC.
        if (!PhotonNetwork.isMasterClient)
            return;

        // The container and trash state are read before RemoveCard, so the alternate lands in the
        // same container, or in its trash, even if removal changes this card's fields.
        var tempContainer = container;
        bool trashed = this.IsInTrash;
        container.RemoveCard(this);
        if(!trashed)
            tempContainer.AddCard(alternateCard);
        else
        {
            tempContainer.Trash(alternateCard);
        }
    }

    /// <summary>
    /// The CardView prefab is loaded once into the static cache. The card's transform is parented
    /// under the new view at local zero, so moving the view moves the card.
    /// </summary>
    public void InitView()
    {
        if (!cardViewPrefab)
            cardViewPrefab = Resources.Load<GameObject>("CardView");

        GameObject newView = Instantiate(cardViewPrefab);
        newView.name = name + "_CardView";

        view = newView.GetComponent<CardView>();
        view.transform.position = transform.position;
        transform.parent = view.transform;
        transform.localPosition = Vector3.zero;

        view.Card = this;
    }

	/// <summary>
	/// Replaces each prefab reference in triggeredAbilities with a per-card instance, in place.
	/// After this runs, the list holds children of this card, not prefabs. InitAbility is called
	/// only on the triggered abilities.
	/// </summary>
	protected virtual void InitAbilities()
	{
		if (activeAbilityPrefab)
		{
            activeAbility = Instantiate (activeAbilityPrefab) as Ability;
            activeAbility.card = this;
            activeAbility.transform.parent = transform;
            activeAbility.transform.localPosition = Vector3.zero;
		}

		for (int i = 0; i < triggeredAbilities.Count; i++)
        {
			TriggeredAbility ability = Instantiate(triggeredAbilities[i]) as TriggeredAbility;
			triggeredAbilities[i] = ability;

            ability.card = this;
            ability.transform.parent = transform;
            ability.transform.localPosition = Vector3.zero;
			ability.InitAbility();
		}
    }
		

	/// <summary>
	/// Every card listens for ROUND_STARTED. Only troops and hive cards get the phase-end
	/// notifications, which drive the death check in Notify.
	/// </summary>
	protected virtual void RegisterListeners()
	{
        NotificationCenter.AddListener(this, Notification.ROUND_STARTED);

		// register for turn transitions
		if (type == CardType.TROOP || type == CardType.HIVE)
		{
		    NotificationCenter.AddListener(this, Notification.PHASE_ENDED);
            NotificationCenter.AddListener(this, Notification.COMBAT_PHASE_ENDED);
			NotificationCenter.AddListener(this, Notification.FIGHT_ROUND_ENDED);
		}
	}


    /// <summary>
    /// Restricts syncing to this component, sent reliably with delta compression.
    /// </summary>
    protected virtual void OnPhotonInstantiate()
    {
        //we only synchronize the bare minimum, otherwise we get bitten
        //by issues with instantiation
        photonView.ObservedComponents.Clear();
        photonView.ObservedComponents.Add(this);
        photonView.synchronization = ViewSynchronization.ReliableDeltaCompressed;
    }

    /// <summary>
    /// Serialize with ref writes on the sending side and reads on receivers. The order of these
    /// calls is therefore the wire format, and it must stay identical for both. Nothing is sent or
    /// read while the view is missing or disabled.
    /// </summary>
    protected virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (!view || !view.Enabled)
            return;
        
        stream.Serialize(ref power);
        stream.Serialize(ref hp);
        stream.Serialize(ref damage);
        stream.Serialize(ref dmgPrevention);
        stream.Serialize(ref armorValue);
        stream.Serialize(ref firstStriker);
        stream.Serialize(ref combatsThisRound);
        stream.Serialize(ref revealed);
        stream.Serialize(ref revealCanceled);
        stream.Serialize(ref cost);
        stream.Serialize(ref instant);
        stream.Serialize(ref trampler);
    }

    /// <summary>
    /// The master decides whether the play is legal. Clients only send the target container's view
    /// ID.
    /// </summary>
    public void PlayCardRequest(CardContainer cc)
    {
        photonView.RPC("RPC_RequestPlayCard",PhotonTargets.MasterClient,cc.photonView.viewID);
    }

    /// <summary>
    /// Runs on the master. If the container refuses the card, everyone is told through
    /// CARD_PLAY_CANCELED and nothing moves.
    /// </summary>
    [PunRPC]
    protected void RPC_RequestPlayCard(int photonViewId)
    {
        var cc = PhotonView.Find(photonViewId).GetComponent<CardContainer>();
        if (cc.CanTakeCard(this))
        {
            Play(cc);
        }
        else
        {
            NotificationCenter.NetAnnounce(Notification.CARD_PLAY_CANCELED, this);
        }
        
    }

    /// <summary>
    /// Outside debug mode, a card can't be played before its wave. For example, wave 3 while
    /// Game.wave is 2 returns false. During WRAP_UP and COMBAT, only cards in hand qualify.
    /// </summary>
    public virtual bool CanPlay
    {
        get
        {
            if (Player.Ready)
                return false;
            if (GameController.instance.DEBUG_MODE)
            {
                if (!container || container.type == ContainerType.DECK || Game.currentPhase == GamePhase.OFF || Game.currentPhase == GamePhase.DRAW)
                    return false;
            }
            else
            {
                if (!container || container.type == ContainerType.DECK || Game.currentPhase == GamePhase.OFF || Game.currentPhase == GamePhase.DRAW || Game.wave < this.wave)
                    return false;
            }
            
            if(Game.currentPhase == GamePhase.WRAP_UP || Game.currentPhase == GamePhase.COMBAT)
            {
                if(container.type != ContainerType.HAND)
                    return false;
            }

            return true;
        }
    }
    //Called when the card had no container, so doesn't know what to do with it (played from hand)
    public virtual bool Play()
    {
        // Trash with no target sends the card to its owner's deck trash.
        Trash ();

        NotificationCenter.NetAnnounce(Notification.CARD_PLAYED, this);

        return true;
    }

    //Called with the owner container included.
    public bool Play(CardContainer cc)
    {

        cc.AddCard(this);

        NotificationCenter.NetAnnounce(Notification.CARD_PLAYED, this);

        return true;
    }

    /// <summary>
    /// idx is -1 when the ability is not in triggeredAbilities. RPC_PlayAbility maps -1 to
    /// activeAbility. Targets travel as photon view IDs and are resolved on each client.
    /// </summary>
    public virtual void PlayAbility(Ability a, int optionalParameter)
    {
        List<int> ids = new List<int>();

        if (a.targets != null)
        {
            foreach (var card in a.targets)
            {
                ids.Add(card.photonView.viewID);
            }
        }

        var idx = triggeredAbilities.IndexOf(a);
        NotificationCenter.NetAnnounce(Notification.ABILITY_PLAYED, this, idx, PhotonTargets.All);

        photonView.RPC("RPC_PlayAbility", PhotonTargets.All, ids.ToArray(), idx, optionalParameter);
    }

    /// <summary>
    /// Only the master sends the FX RPC. Null or destroyed targets are skipped. GetAbilityIndex
    /// supplies the index and division flag passed to GetAbility.
    /// </summary>
    public virtual void PlayAbilityEffect(Ability a)
    {
        List<int> ids = new List<int>();
        if (PhotonNetwork.isMasterClient)
        {

            if (a.targets != null)
            {
                for (int i = 0; i < a.targets.Count; i++)
                {
                    if (a.targets[i])
                    {
                        ids.Add(a.targets[i].photonView.viewID);
                    }
                }

            }
            int index = 0;
            bool isDivisionAbility = false;
            a.GetAbilityIndex(out index, out isDivisionAbility);

            photonView.RPC("RPC_PlayAbilityFX", PhotonTargets.All, ids.ToArray(), index, isDivisionAbility);
        }

    }

    /// <summary>
    /// Index -1 selects the active ability. Any other index selects a triggered ability.
    /// </summary>
    public virtual Ability GetAbility(int index, bool isDivision)
    {
        return (index == -1) ? activeAbility : triggeredAbilities[index];
    }

    /// <summary>
    /// Runs on every client. An empty target list is passed to Resolve as null rather than as an
    /// empty array.
    /// </summary>
    [PunRPC]
    public virtual void RPC_PlayAbility(int[] targetIDs, int index, int optionalParameter)
    {
        var targets = new List<Card>();

        foreach (int id in targetIDs)
        {
            Card target = PhotonView.Find(id).GetComponent<Card>();
            targets.Add(target);
        }

        Ability ability = (index == -1) ? activeAbility : triggeredAbilities[index];

        if(!ability)
        {
            Debug.LogWarning("Cant find ability");
            return;
        }

        if (targets.Count == 0)
        {
            ability.Resolve(null, optionalParameter);
        }
        else
        {
            ability.Resolve(targets.ToArray(), optionalParameter);
        }
    }

    [PunRPC]
    protected virtual void RPC_PlayAbilityFX(int[] targetIDs, int index, bool isDivision)
    {
        var targets = new List<Card>();

        foreach (int id in targetIDs)
        {
            Card target = PhotonView.Find(id).GetComponent<Card>();
            targets.Add(target);
        }

        Ability ability = GetAbility(index, isDivision);

        if (!ability)
        {
            Debug.LogWarning("Cant find ability");
            return;
        }

        ability.PlayEffect(targets);
    }


    /// <summary>
    /// Equipment is unequipped and trashed first. With no target the card goes to its owner's deck
    /// trash. With no owner either, it logs an error and returns without announcing CARD_TRASHED.
    /// </summary>
    public virtual void Trash(CardContainer target = null, bool force = false)
	{
        UnequipAll();
        if (!target)
        {
            if (!owner)
            {
                Debug.LogErrorFormat(this, "Trash called on card ({0}) with no target or owner, failing!", this);
                return;
            }
            
            owner.deck.Trash(this);
        }
        else
            target.Trash(this);

        NotificationCenter.NetAnnounce(Notification.CARD_TRASHED, this);
    }

    /// <summary>
    /// UnequipAll runs even when the card is already burned. Setting Owner to null goes through
    /// RPC_SetOwner on all clients. Only the master moves the card into Limbo.
    /// </summary>
    public virtual void Burn()
    {
        UnequipAll();
        if (isBurned)
            return;

        NotificationCenter.NetAnnounce(Notification.CARD_BURNED, this);

        Owner = null;
        isBurned = true;
        lastCombat = null;
        lastAttacker = null;
        if (PhotonNetwork.isMasterClient)
            Limbo.Burn(this);

    }

    public bool IsInTrash
    {
        get
        {
            // True only when the card's current container lists it in its trash.
            return container &&  container.TrashIndexOf(this) != -1;
        }
    }

    /// <summary>
    /// The equip guard makes repeat calls for the same wearer do nothing. The RPC performs the
    /// attach on every client.
    /// </summary>
    public void Equip(ItemCard c)
    {
        if (c.equipee != this)
        {
            photonView.RPC("RPC_Equip", PhotonTargets.All, c.photonView.viewID);
            c.equipee = this;
        }
    }

    public void Unequip(ItemCard c)
    {
        if (c.equipee == this)
        {
            photonView.RPC("RPC_Unequip", PhotonTargets.All, c.photonView.viewID);
            c.equipee = null;
        }
    }

    /// <summary>
    /// Example: a new WEAPON item is rejected if any equipped item also has WEAPON. Two items
    /// sharing only a trait outside collidingTraits are allowed. An empty equipment list always
    /// allows.
    /// </summary>
    public bool CanEquip(ItemCard equip)
    {
        foreach (var item in equipment)
        {
            if (equip.traits.Intersect(item.traits.Intersect(collidingTraits)).Count() > 0)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Each pass unequips and trashes the first item. The loop relies on Unequip removing that item
    /// from equipment before the next pass reads index zero.
    /// </summary>
    public void UnequipAll()
    {
        while(equipment.Count>0)
        {

            var card = equipment[0];
            Unequip(card);
            card.Trash(null, false);
        }
    }

    /// <summary>
    /// Stat bonuses are added only on the master. hp, power and armorValue reach other clients
    /// through OnPhotonSerializeView. Event handlers and view attachment are applied on every
    /// client.
    /// </summary>
    [PunRPC]
    protected void RPC_Equip(int viewID)
    {
        ItemCard equip =PhotonView.Find(viewID).GetComponent<ItemCard>();

        if (!equip)//This added to prevent invalid viewID errors. 
        {
            Debug.Log("Equip called for non-equip or null viewID: " + viewID);
            return;
        }

        if (equip.equipee)
        {
            Debug.LogError("Equip called for card equipped to something else: " + equip.equipee);
            return;
        }

        equipment.Add(equip);

        if (PhotonNetwork.isMasterClient)
        {
            hp += equip.hp;
            power += equip.power;
            armorValue += equip.armorValue;
        }

        CopyEquipEvents(equip);

        equip.equipee = this;
        view.Attach(equip.view);
    }

    /// <summary>
    /// Example: hp 5 (3 base + 2 from the item) with damage 4. Removing the item leaves hp 3 and
    /// damage 4, so the card goes from alive to dead and is trashed at once on the master.
    /// </summary>
    [PunRPC]
    protected void RPC_Unequip(int viewID)
    {
        ItemCard equip = PhotonView.Find(viewID).GetComponent<ItemCard>();

        if (!equip)
        {
            return;
        }
        if (!equipment.Remove(equip))
        {
            Debug.LogError("Unequip called on equip that wasn't equipped: " + equip);
            return;
        }

        if (PhotonNetwork.isMasterClient)
        {
            bool wasNotDead = !IsDead;
            hp -= equip.hp;
            power -= equip.power;
            armorValue -= equip.armorValue;

            if (wasNotDead && IsDead)
                Trash();
        }
      
        RemoveEquipEvents(equip);


        equip.equipee = null;
        view.DeAttach(equip.view);

    }

    /// <summary>
    /// lastAttacker is set in TakeDamage while the card is alive and read by Die for OnWillKill and
    /// OnKill. died stops Die from running twice.
    /// </summary>
    public CombatCtx lastCombat;
    protected Card lastAttacker;
    protected bool died = false;

    /// <summary>
    /// The nortec side attacks first, then the hive side; either or both may attack. Attack returns
    /// damage above the target's remaining hp. With trample, that excess goes to the next hive card
    /// in the lane, or on the hive side to the next troop, or to the base when no troop is left.
    /// </summary>
    public static void ResolveCombat(CombatCtx ctx)
    {
        int dmg = -1;

        if (ctx.nortecAttacks)
        {
            ctx.nortecCard.combatsThisRound += 1;
            dmg = ctx.nortecCard.Attack(ctx.hiveCard);
            if (ctx.nortecCard.trampler && dmg > 0)
            {
                // Example: a trampling nortec card with power 5 hits the first hive card, which
                // has 2 hp left and no armor. The excess of 3 hits the hive card one slot further
                // in hiveLane, if there is one.
                if (ctx.lane.hiveLane.Count > ctx.lane.hiveLane.IndexOf(ctx.hiveCard) + 1)
                    ctx.lane.hiveLane[ctx.lane.hiveLane.IndexOf(ctx.hiveCard) + 1].TakeDamage(ctx.nortecCard, dmg);
            }
        }

        dmg = -1;
        if (ctx.hiveAttacks)
        {
            ctx.hiveCard.combatsThisRound += 1;
            dmg = ctx.hiveCard.Attack(ctx.nortecCard);
            if (ctx.hiveCard.trampler && dmg > 0)
            {
                Card frontRank = ctx.lane.NextTroop(ctx.nortecCard, false);

                if (frontRank)
                    frontRank.TakeDamage(ctx.hiveCard,dmg);
                else
                    Game.DealBaseDamage(dmg);
            }
        }
    }


    /// <summary>
    /// OnBeforeAttack handlers run before damage is dealt. TakeDamage then uses this card's power
    /// as combat damage.
    /// </summary>
    public virtual int Attack(Card target)
    {
        if (OnBeforeAttack != null)
        {
            OnBeforeAttack(new ProcCtx(this, target, ProcType.ON_BEFORE_ATTACK));
        }

        Debug.Log(name +" is attacking "+ target);
        int dmg = target.TakeDamage(this);

        return dmg;
    }

    /// <summary>
    /// Handlers see the card's power as ON_BASE_DAMAGE. The returned value is always power,
    /// whatever the handlers do to the context.
    /// </summary>
    public virtual int Overrun()
    {
        if (OnOverrun != null)
            OnOverrun(new ProcCtx(this,null,ProcType.ON_BASE_DAMAGE,power));

        return power;
    }
    /// <summary>
    /// Runs two passes. The first applies armor and prevention only to give OnBeforeTakeDamage
    /// handlers the damage they would see. Their change is applied to the raw value, prevention is
    /// restored, and the second pass recomputes on the adjusted raw value. The method returns the
    /// damage above remaining hp.
    /// </summary>
    public int TakeDamage(Card attacker, int dmg, bool shouldProc = true, bool isCombatDmg = false)
    {
        int prevention = dmgPrevention;
        int unProccedDmg = dmg;
        // A raw value of -99 stands for Game.Wave. It is replaced only in the raw value used by
        // the second pass.
        unProccedDmg = unProccedDmg == -99 ? Game.Wave : unProccedDmg;

        if (type == CardType.TROOP || type == CardType.HIVE)
        {
            dmg -= armorValue;

            if (dmg < 0)
            {
                dmg = 0;
            }


            if (dmgPrevention > 0 && dmg >0)
            {
                if (!attacker.ignoresDmgPrevention)
                {
                    dmgPrevention -= dmg;

                    if (dmgPrevention <= 0)
                    {
                        dmg = Mathf.Abs(dmgPrevention);
                        dmgPrevention = 0;
                    }
                    else
                    {
                        dmg = 0;
                    }
                }

                // Any positive hit consumes all remaining prevention, even when the attacker
                // ignores prevention and none of it was used.
                dmgPrevention = 0;
            }
        }

        if(shouldProc && OnBeforeTakeDamage != null)
        {
            var beforeCtx = new ProcCtx(attacker, this, ProcType.ON_BEFORE_TAKE_DAMAGE, dmg, isCombatDmg);
            OnBeforeTakeDamage(beforeCtx);
            // Example: raw 5, armor 1, prevention 2. The first pass gives 2. If handlers cut it to
            // 1, raw becomes 4. The second pass gives 4-1=3, and 3 minus prevention 2 leaves 1.
            unProccedDmg -= dmg - beforeCtx.damage;
            dmg = beforeCtx.damage;
        }

        // The reveal is triggered by the first pass's result, not by the final damage.
        if(dmg>0)
            StartCoroutine(Reveal());

        dmgPrevention = prevention;
        dmg = unProccedDmg;

        int excessDmg = 0;

        if (!IsDead)
            lastAttacker = attacker;

        if (type == CardType.TROOP || type == CardType.HIVE)
        {

            dmg -= armorValue; // armor is applied EVERY time damage is taken

            if (dmg < 0)
            {
                dmg = 0;
            }


            if (dmgPrevention > 0 && dmg > 0)
            {
                if (!attacker.ignoresDmgPrevention)
                {
                    dmgPrevention -= dmg;

                    if (dmgPrevention <= 0)
                    {
                        dmg = Mathf.Abs(dmgPrevention);
                        dmgPrevention = 0;
                    }
                    else
                    {
                        dmg = 0;
                    }
                }

                dmgPrevention = 0;
            }

            // Damage is capped at remaining hp. Example: currentHP 2 and dmg 5 give excess 3, and
            // damage grows by only 2.
            if(dmg > currentHP)
            {
                excessDmg = dmg - currentHP;
            }

            dmg -= excessDmg;

            damage += dmg;
        }

        ProcCtx ctx = new ProcCtx(attacker, this, ProcType.ON_TOOK_DAMAGE, dmg, isCombatDmg, excessDmg);

        // The same ctx object goes to each handler in turn with its type changed. A handler that
        // edits ctx.damage therefore affects whether OnAttackDamage fires and what the view is
        // told.
        if(OnTakeDamage!=null && shouldProc && dmg > 0)
            OnTakeDamage(ctx);

        if (type == CardType.TROOP || type == CardType.HIVE)
        {
            //We assume here that if isCombatDmg, attacker == hiveCard or nortec card.
            if (isCombatDmg && shouldProc && attacker.OnAttack!=null)
            {
                ctx.type = ProcType.ON_ATTACK;
                attacker.OnAttack(ctx);
            }

            if (ctx.damage > 0 && attacker.OnAttackDamage != null)
            {
                ctx.type = ProcType.ON_ATTACK_DAMAGE;
                attacker.OnAttackDamage(ctx);
            }

            ctx.type = ProcType.ON_TOOK_DAMAGE;
            photonView.RPC("RPC_TookDamage", PhotonTargets.All, ctx.damage + ctx.excessDamage);
        }

        // Non-troop, non-hive cards skip armor and prevention, so items see the adjusted raw
        // damage. A deployable item, other than the one excluded by id, is trashed on any damage.
        if (dmg > 0 && type == CardType.ITEM)
        {
            var item = this as ItemCard;
            if (item.isDeployable && item.id != CardID.HARPY_BIO_MECH_WINGS)
            {
                photonView.RPC("RPC_TookDamage", PhotonTargets.All, dmg);

                if (isCombatDmg && attacker.OnAttack != null)
                {
                    attacker.OnAttack(new ProcCtx(attacker, this, ProcType.ON_ATTACK, dmg, true, excessDmg));
                }

                item.Trash();
            }
        }

        // This card returns its whole damage as excess instead of only the overflow.
        if (id == CardID.VOID_MINE)
        {
            excessDmg = dmg;
        }
        return excessDmg;
    }

    /// <summary>
    /// Combat damage at the attacker's power, flagged as combat damage so the attacker's OnAttack
    /// fires.
    /// </summary>
    public int TakeDamage(Card attacker, bool shouldProc = true)
    {
        return TakeDamage(attacker, attacker.power, shouldProc,true);
    }

	public bool FirstStriking
	{
		get
		{
			// True only before this card's first combat in the current round.
			return firstStriker && combatsThisRound == 0;
		}
	}

	public bool IsDead
	{
		get
		{
            // Only troops and hive cards can die. Invulnerable cards are never dead, whatever
            // their damage.
            if (type != CardType.HIVE && type != CardType.TROOP )
                return false;

			return damage >= hp && !invulnerable;
		}
	}
    protected void OnDestroy()
    {
        NotificationCenter.RemoveListener(this);
        cards.Remove(this);
		if(view)
		    Destroy(view.gameObject);
    }

    /// <summary>
    /// On leaving the room, pooled effects are despawned and the view is destroyed. Listeners are
    /// removed only if a game phase is running.
    /// </summary>
    protected void OnLeftRoom()
    {
        DespawnPooledPrefabs();

        if (Game.currentPhase != GamePhase.OFF)
        {
            NotificationCenter.RemoveListener(this);
        }

        if (view)
            Destroy(view.gameObject);
    }

    /// <summary>
    /// Broadcasting on the view reaches this card too, since InitView parents the card under its
    /// view.
    /// </summary>
    void DespawnPooledPrefabs()
    {
        if (view != null)
        {
            view.BroadcastMessage("Despawn", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            BroadcastMessage("Despawn", SendMessageOptions.DontRequireReceiver);
        }
    }
    /// <summary>
    /// Links this card to its alternate. disable hides the alternate's view. Awake sends it to both
    /// cards with opposite flags.
    /// </summary>
    [PunRPC]
    protected void RPC_SetAlternateCard(int viewID, bool disable)
    {
        var cardView = PhotonView.Find(viewID);
        alternateCard = cardView.GetComponent<Card>();
        if(disable)
            alternateCard.view.gameObject.SetActive(false);
    }
	public bool IsAlive
	{
		get
		{
			return !IsDead;
		}
	}
	public int currentHP
	{
		get
		{
			// Goes negative when damage exceeds hp.
			return hp - damage;
		}
	}

	/// <summary>
	/// ROUND_STARTED resets combat counts and per-round ability uses. FIGHT_ROUND_ENDED clears
	/// damage prevention. Each of the four notifications then runs the death check.
	/// </summary>
	public void Notify(Notification n, object data)
	{
		if(n == Notification.ROUND_STARTED)
		{
			combatsThisRound = 0;
			RefreshAbilities();
		}

		if( n == Notification.FIGHT_ROUND_ENDED)
		{
			dmgPrevention = 0; 
		}

		if(n == Notification.ROUND_STARTED || n == Notification.PHASE_ENDED || n == Notification.COMBAT_PHASE_ENDED || n == Notification.FIGHT_ROUND_ENDED)
		{
		    if (IsDead)
		        Die();
		}
	}

	/// <summary>
	/// Runs only on the master, once per death, and only for active objects. died is set before
	/// OnDeath, so a call made again from inside a handler returns early. If handlers heal the
	/// card, died is cleared so it can die later.
	/// </summary>
	public void Die()
	{
        if (died)
            return;

        if (!gameObject.activeInHierarchy)
            return;
		
		if(!PhotonNetwork.isMasterClient)
			return;

		died = true;
		if (OnDeath!=null)
		{
			OnDeath(new ProcCtx(this,null,ProcType.ON_DEATH));
		}

        NotificationCenter.NetAnnounce(Notification.CARD_WOULD_BE_KILLED,this);

		if (IsDead)
		{
            if (Game.currentPhase == GamePhase.COMBAT && lastAttacker != null && lastAttacker.OnWillKill!=null)
            {
                lastAttacker.OnWillKill(new ProcCtx(lastAttacker, this, ProcType.ON_WILL_KILL));
            }

            // Burned cards skip after-death handlers, the kill announcement and trashing. The card
            // is trashed only if it is still dead after OnAfterDeath and OnKill, which may heal
            // it.
            if (!isBurned)
            {
                if (OnAfterDeath != null)
                {
                    OnAfterDeath(new ProcCtx(this, null, ProcType.ON_AFTER_DEATH));
                }

                NotificationCenter.NetAnnounce(Notification.CARD_KILLED, this);

                if (Game.currentPhase == GamePhase.COMBAT && lastAttacker != null && lastAttacker.OnKill != null)
                {
                    lastAttacker.OnKill(new ProcCtx(lastAttacker, this, ProcType.ON_KILL));
                }

                if (IsDead)
                    Trash(null, true);
            }

		}
		else
		{
			died = false;
		}

        lastAttacker = null;
        lastCombat = null;
	}

    /// <summary>
    /// Clears the death and burn flags, optionally resets the active ability's round uses, and
    /// heals all damage.
    /// </summary>
    public void Ressurect(bool resetAbility = true)
    {
        died = false;
        isBurned = false;
        if (resetAbility && activeAbility)
            activeAbility.usesThisRound = 0;
        Heal();
    }


	protected virtual void RefreshAbilities()
	{
		if (activeAbility)
		{
			activeAbility.usesThisRound = 0;
		}

		foreach (Ability triggeredAbility in triggeredAbilities)
		{
			triggeredAbility.usesThisRound = 0;
		}
	}

	/// <summary>
	/// A negative amount heals all damage. At wave 3 or later, a healer whose owner is MED_BAY
	/// heals one more. Example: damage 4, healing 2 gives 4-3=1. A non-null healer must have an
	/// owner. Damage never drops below zero.
	/// </summary>
	public virtual void Heal(int healing = -1, Card healer = null)
	{
		if (healing < 0)
			damage = 0;
		else
		{
		    if (healer && healer.owner.id == CardID.MED_BAY && Game.wave >= 3)
		    {
		        healing += 1;
		    }
			damage -= healing;
			if (damage < 0)
				damage = 0;
		}
	}

	/// <summary>
	/// Prevention stacks additively and gets the same MED_BAY bonus as Heal. Zero or negative
	/// amounts are ignored. healer and its owner must be non-null. A non-master call still changes
	/// the local value.
	/// </summary>
	public virtual void DamagePrevention(int prevention, Card healer)
	{
		if(!PhotonNetwork.isMasterClient)
			Debug.LogWarning("DamagePrevention called in non-master client! Won't propagate.");

		if (prevention > 0)
		{
            if (healer.owner.id == CardID.MED_BAY && Game.wave >= 3)
            {
                prevention += 1;
            }

			dmgPrevention += prevention;

		}
	}

	public int DmgPrevention
	{
		get
		{
			return dmgPrevention;
		}
	}

	/// <summary>
	/// Merges an equipped item's handlers for five events into this card's events, so they fire
	/// with this card's contexts. RemoveEquipEvents takes back the same five.
	/// </summary>
	protected void CopyEquipEvents(Card other)
	{
		OnDeath += other.OnDeath;
		OnAfterDeath += other.OnAfterDeath;
		OnAttack += other.OnAttack;
		OnBeforeAttack += other.OnBeforeAttack;
		OnTakeDamage += other.OnTakeDamage;
	}

	protected void RemoveEquipEvents(Card other)
	{
		OnDeath -= other.OnDeath;
		OnAfterDeath -= other.OnAfterDeath;
		OnAttack -= other.OnAttack;
		OnBeforeAttack -= other.OnBeforeAttack;
		OnTakeDamage -= other.OnTakeDamage;
	}

	/// <summary>
	/// The setter changes nothing locally. It sends RPC_SetOwner to all clients only when the value
	/// differs, with -1 meaning no owner.
	/// </summary>
	public Division Owner
	{
		get
		{
			return owner;
		}
		set
		{
			if(owner != value)
			{
				int id = (value == null) ? -1 : (int)value.id;
				photonView.RPC("RPC_SetOwner", PhotonTargets.All, id);
			}
		}
	}

	/// <summary>
	/// An id that matches no division leaves the owner unchanged.
	/// </summary>
	[PunRPC]
	protected void RPC_SetOwner(int divisionID)
	{
		if (divisionID == -1)
		{
			owner = null;
			return;
		}

		// look up relevant card
		foreach (var division in Game.instance.divisions)
		{
			if((int)division.id == divisionID)
			{
				owner = division;
				return;
			}
		}
	}

	[PunRPC]
	protected void RPC_TookDamage(int dmg)
	{
		view.TookDamage(dmg);
	}

    /// <summary>
    /// Synced in OnPhotonSerializeView and checked by Reveal to skip a repeated request.
    /// </summary>
    public bool revealed;

	/// <summary>
	/// Does nothing if the card is already in the requested state. The master mirrors only the view
	/// flip to other clients. Before-reveal handlers and HIVE_REVEALED run only when revealing with
	/// resolveFX. OnReveal itself fires later, from ResolveRevealFXs.
	/// </summary>
	public IEnumerator Reveal(bool reveal = true, bool resolveFX = true)
	{
		if (revealed == reveal)
			yield break;
        
        revealed = reveal;

		if (PhotonNetwork.isMasterClient)
		{
            photonView.RPC("RPC_Reveal", PhotonTargets.Others, reveal);
        }

        //Resolve Reveal Effects
        if (revealed && resolveFX)
        {
            if(OnBeforeReveal != null)
            {
                OnBeforeReveal(new ProcCtx(this, null, ProcType.ON_BEFORE_REVEAL));
            }

            if (PhotonNetwork.isMasterClient && type == CardType.HIVE)
            {
                NotificationCenter.Announce(Notification.HIVE_REVEALED, this);
            }
        }

        yield return view.StartCoroutine(view.Reveal(reveal));
	}

    /// <summary>
    /// A non-master client forwards the request to the master, which then runs Reveal and mirrors
    /// the result.
    /// </summary>
    [PunRPC]
    public void ClientReveal(bool reveal = true, bool resolveFX = true)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            photonView.RPC("ClientReveal", PhotonTargets.MasterClient, reveal, resolveFX);
            return;
        }
            

        StartCoroutine(Reveal(reveal, resolveFX));
    }

    [PunRPC]
    protected void RPC_Reveal(bool reveal)
    {
        view.StartCoroutine(view.Reveal(reveal));
    }

    /// <summary>
    /// Skipped when the reveal was canceled or no handler is attached.
    /// </summary>
    public void ResolveRevealFXs()
    {
        if (!revealCanceled && HasRevealFX)
        {
            OnReveal(new ProcCtx(this, null, ProcType.ON_REVEAL));
        }
    }

	/// <summary>
	/// Every client despawns its pooled effects and stops listening. Only the master destroys the
	/// networked object.
	/// </summary>
	[PunRPC]
	protected void RPC_RemoveFromGame()
	{
		DespawnPooledPrefabs();

		if(PhotonNetwork.isMasterClient)
			PhotonNetwork.Destroy(this.gameObject);
		NotificationCenter.RemoveListener(this);
	}

	public bool HasRevealFX
	{
		get
		{
            return OnReveal != null;
		}
	}

	public virtual void RemoveFromGame()
	{
		photonView.RPC("RPC_RemoveFromGame", PhotonTargets.All);
	}

    /// <summary>
    /// Returns null and logs an error when the view or its Card component is missing.
    /// </summary>
    public static Card FindByPhotonViewID(int photonViewId)
    {
        PhotonView pv = PhotonView.Find(photonViewId);
        if (!pv)
        {
            Debug.LogError("Tried to find a card with photonViewID" + photonViewId + " and failed!");
            return null;
        }

        Card c = pv.GetComponent<Card>();

        if(!c)
        {
            Debug.LogError("PhotonViewID" + photonViewId + " does not have a Card component!");
        }

        return c;
    }

	/// <summary>
	/// Loads the prefab asset, not a scene instance. Returns null after logging when no resource is
	/// found.
	/// </summary>
	public static Card LoadByID(CardID id)
    {
        Card cardToLoad =  Resources.Load<Card> (PathForID (id));

		if (!cardToLoad) 
		{
			Debug.LogError ("Could not find Card resource: " + id);
		}

        return  cardToLoad;
    }

	public static string PathForID(CardID id)
    {
        string pathPrefix = "Cards/";
        // Example: an id with value 1005 gives "Cards/Items/" followed by the enum name.
        return pathPrefix + FolderForID(id) + id.ToString();
    }

    /// <summary>
    /// Master only. The card is spawned at (1000,1000,1000) as a scene object, owned by the room
    /// rather than by a player.
    /// </summary>
    public static Card InstantiateByID(CardID id)
    {
        if(!PhotonNetwork.isMasterClient)
        {
            Debug.LogError("Card Instantiation called on a client, this is a BUG.");
            return null;
        }
        return PhotonNetwork.InstantiateSceneObject(PathForID(id),new Vector3(1000,1000,1000),Quaternion.identity,0,null).GetComponent<Card>();
    }

    /// <summary>
    /// The folder comes from the numeric id range: below 1000, 1000–1999, 2000–2999, 3000–3999, and
    /// 4000 and up.
    /// </summary>
    public static string FolderForID(CardID id)
    {
        string folderPrefix = string.Empty;

        //Troops
        if ((int)id < 1000)
            folderPrefix += "Troops/";

        //Items
        if ((int)id >= 1000 && (int)id < 2000)
            folderPrefix += "Items/";

        //Divisions
        if ((int)id >= 2000 && (int)id < 3000)
            folderPrefix += "Divisions/";

        //Hive
        if ((int)id >= 3000 && (int)id < 4000)
            folderPrefix += "Hive/";

        //Global Troops
        if ((int)id >= 4000)
            folderPrefix += "Xenosathem/";

        return folderPrefix;
    }

	/// <summary>
	/// Uses the same id ranges as FolderForID. Ids of 4000 and up map to RESOURCE.
	/// </summary>
	public static CardType CardTypeForID(CardID id)
	{
		//Troops
		if ((int)id < 1000)
			return CardType.TROOP;


		//Items
		if ((int)id >= 1000 && (int)id < 2000)
			return CardType.ITEM;

		//Divisions
		if ((int)id >= 2000 && (int)id < 3000)
			return CardType.DIVISION;


		//Hive
		if ((int)id >= 3000 && (int)id < 4000)
			return CardType.HIVE;


		//Global Troops
		if ((int)id >= 4000)
			return CardType.RESOURCE;


        return CardType.RESOURCE;
    }

    /// <summary>
    /// Sorts HIVE first, then ITEM, TROOP and RESOURCE, then any other type by enum order. Cards of
    /// the same type sort by title. A null other sorts before this card.
    /// </summary>
    public int CompareTo(Card other)
    {
        if (other == null)
            return 1;

        if (type == other.type)
            return String.Compare(this.title, other.title);

        if (type == CardType.HIVE)
            return -1;

        if (other.type == CardType.HIVE)
            return 1;

        if (type == CardType.ITEM)
            return -1;

        if (other.type == CardType.ITEM)
            return 1;

        if (type == CardType.TROOP)
            return -1;

        if (other.type == CardType.TROOP)
            return 1;

        if (type == CardType.RESOURCE)
            return -1;

        if (other.type == CardType.RESOURCE)
            return 1;

        return type.CompareTo(other.type);
    }

    /// <summary>
    /// Shared by every card and loaded on the first InitView call.
    /// </summary>
    private static GameObject cardViewPrefab;
}
