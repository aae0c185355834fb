/*
 * Holds one division's lane: a list of troop slots and the hive container they face. State
 * snapshots the hive lane and each slot so a lane can be compared or restored through LoadState.
 * FillHiveLane deals hive cards into the lane. Advancement moves hive cards forward, tells every
 * client to redraw, then slides troops toward slot 0. Kill and burn notifications are counted per
 * lane through the back-reference that Awake sets on each slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using System;
using System.Linq;

// One division's lane: its troop slots and the hive lane they face
public class DivisionLane : Photon.MonoBehaviour, IEventListener
{
    /// <summary>
    /// Serializable snapshot of the lane: one container state for the hive lane and one per troop
    /// slot, in slot order.
    /// </summary>
    [System.Serializable]
    public class State : System.IEquatable<State>
    {
        public CardContainer.State hiveLane;
        public List<CardContainer.State> nortecSlots;

        public State(DivisionLane lane)
        {
            hiveLane   = new CardContainer.State(lane.hiveLane);
            nortecSlots = new List<CardContainer.State>();

            foreach(var slot in lane.nortecSlots)
               nortecSlots.Add(new CardContainer.State(slot));         
        }

        /// <summary>
        /// Checks the hive lane first, then the slots in order, and logs which part differed before
        /// returning false, so the console shows where a mismatch came from.
        /// </summary>
        public bool Equals(State other)
        {
            if(other == null)
                return false;
                
            if (!hiveLane.Equals(other.hiveLane))
            {
                Debug.LogError("hiveLane");
                return false;
            }
            if (!nortecSlots.SequenceEqual(other.nortecSlots))
            {
                Debug.LogError("nortecSlots");
                return false;
            }
            return true;
        }
    }


    // Divison to render against
    protected Division division;

    // Relevant GameObjects
    public CardContainer deck;
    public CardContainer                       hiveLane;
    public List<LaneSlot> nortecSlots   = new List<LaneSlot>();
    public DivisionPanel divisionPanel;        // Share nametags and icon
    
    public int troopsKilledThisRound;     // Troops lost in this lane this round
    public int enemiesKilledThisRound;    // Enemies killed in this lane this round

    // Restore the lane from a saved state
    public void LoadState(State s, bool instantiate = true)
    {
        // The saved list is indexed by this lane's own slot count, so the state must hold at least
        // as many slot entries as the lane has.
        for(int i = 0; i < nortecSlots.Count; ++i)
            nortecSlots[i].LoadState(s.nortecSlots[i], instantiate);

        hiveLane.LoadState(s.hiveLane, instantiate);
    }

    // By default 
    void Awake()
    {
        // Gives each slot a back-reference to this lane; Notify relies on it to tell whether a
        // dead troop belonged here.
        foreach(var container in nortecSlots)
            container.lane = this;
    }
    void Start()
    {
        NotificationCenter.AddListener(this, Notification.ROUND_ENDED);
        NotificationCenter.AddListener(this, Notification.CARD_KILLED);
        NotificationCenter.AddListener(this, Notification.CARD_BURNED);
        NotificationCenter.AddListener(this, Notification.FIGHT_ROUND_ENDED);
    }

    /// <summary>
    /// Unregisters from every notification so the center keeps no reference to a destroyed lane.
    /// </summary>
    void OnDestroy()
    {
        NotificationCenter.RemoveListener(this);
    }

    public void FillHiveLane(float delay = 0)
    {
        // Waves count from 1, so wave 1 draws from hiveDecks[0]. Four cards come off its top; with
        // delay 0 they start animating at 0, 0.1, 0.2 and 0.3 seconds.
        var hiveDeck = Game.hiveDecks[Game.wave - 1];

        for(int i = 0; i < 4; ++i)
        {
            var card = hiveDeck.GetTopCard();
            card.revealed = false;

            // Stagger the animation!
            card.view.AddDelay((float)i * 0.1f + delay);
            
            card.Play(hiveLane); // Shuffled in
        }
    }

    public void ReassignOwner()
    {
        foreach(var container in nortecSlots)
            foreach(var card in container.cards)
                card.Owner = division;
    }
    
    // Turns over the card
    public IEnumerator Reveal(int slot = 0)
    {
        var enemy = hiveLane[slot];
        yield return StartCoroutine(enemy.Reveal(true, true));
    }

    // Returns the cards turn order
    public Card NextTroop(Card c = null, bool reverse = false)
    {
        // Finds the index of the slot whose first card is c, then returns the first card of the
        // next occupied slot after it. A null or unknown c starts the scan before slot 0, so the
        // lane's first troop comes back. Example with slots A, empty, B: c = A gives i = 0, slot 1
        // is skipped and B is returned; c = B returns null.
        if(!reverse)
        {
            int i = 0;
            var lowestTroop = nortecSlots[i][0];
            
            if(c == null)
                lowestTroop = null;

            while(lowestTroop != c)
            {
                ++i;
                if(i >= nortecSlots.Count)
                {
                    i = -1; // Because we add one at loop exit
                    break;
                }

                lowestTroop = nortecSlots[i][0];
            }

            lowestTroop = null;
            if (c == null)
                i = -1;
            for (int j = i + 1; j < nortecSlots.Count; ++j)
            {
                lowestTroop = nortecSlots[j][0];
                if (lowestTroop)
                    break;
            }
            
            return lowestTroop;
        }
        else
        {
            // Iterate backwards
            int i = 3;
            // Mirrors the forward search from index 3 toward slot 0. A null or unknown c sets i to
            // 4, so the scan starts at slot 3 and returns the highest-numbered occupied slot's
            // card.
            var highestTroop = nortecSlots[i][0];

            if(c == null)
                highestTroop = null;

            while(highestTroop != c)
            {
                --i;
                if(i < 0)
                {
                    i = 4; // Because we minus one at loop exit
                    break;
                }

                highestTroop = nortecSlots[i][0];
            }

            highestTroop = null;

            if (c == null)
                i = 4;
            for (int j = i - 1; j >= 0; --j)
            {
                highestTroop = nortecSlots[j][0];
                if (highestTroop)
                    break;
            }

            return highestTroop;
        }
    }

    // Advance the hive and move the troops forward
    public IEnumerator Advancement()
    {
        ((HiveContainer)hiveLane).AdvanceCards();
        // The RPC also runs on this client. It resets the hive's advancement and rearranges the
        // hive and first slot views.
        photonView.RPC("RPC_ArrangeHive", PhotonTargets.All);

        bool anyTroop = true;

        // Each pass shifts slots 1 to 3 down by one while slot 0 is empty. Because anyTroop starts
        // true, there is at least one pass, and a pass that finds no troop ends the loop. Example:
        // with only slot 2 filled, the first pass moves it to slot 1 and the second to slot 0,
        // then the loop stops.
        while (nortecSlots[0][0] == null && anyTroop)
        {
            anyTroop = false;

            for (int i = 0; i < 3; i++)
            {
                if (nortecSlots[i + 1][0])
                {
                    anyTroop = true;
                    // Announced before the shift, with the card still sitting in slot i+1.
                    NotificationCenter.NetAnnounce(Notification.CARD_ADVANCED, nortecSlots[i + 1][0]);
                }

                LaneSlot slot = nortecSlots[i + 1];

                slot.ShiftTo(nortecSlots[i]);
            }

            yield return new WaitForSeconds(0.5f);
        }
        
        yield return new WaitForSeconds(0.5f);
    }

    // only visual effects
    [PunRPC]
     void RPC_ArrangeHive()
    {
        ((HiveContainer)hiveLane).ResetAdvancement();
        hiveLane.view.ArrangeCards();
        nortecSlots[0].view.ArrangeCards();
    }

    // Close / open the panel for user examination
    public void ToggleDivisionPanel(bool on)
    {
        divisionPanel.gameObject.SetActive(on);
    }

    // Set-up opponent icons
    public Division Division
    {
        get {return division;}
        set
        {
            division              = value;
            divisionPanel.Division = division;
        }
    }

    // Track statistics for diagnostics
    public void Notify(Notification n, object data)
    {
        // The counters are cleared at round end and grow with each kill or burn of a card from
        // this lane.
        if(n == Notification.ROUND_ENDED)
        {
            troopsKilledThisRound  = 0;
            enemiesKilledThisRound = 0;
        }
        else if(n == Notification.CARD_BURNED || n == Notification.CARD_KILLED)
        {
            try
            {
                // data is cast to the dead card's PhotonView. Any exception from the cast or the
                // lookup is logged rather than thrown.
                Card card = ((PhotonView)data).GetComponent<Card>();
                if(!card)
                    return;


                if(card.type == CardType.TROOP)
                {
                    // A card that has already left its slot is matched through its previous
                    // container.
                    LaneSlot container = card.container as LaneSlot;
                    if(!container)
                    {
                        container = card.previousContainer as LaneSlot;
                    }

                    if(container && container.lane == this)
                        troopsKilledThisRound++;
                }
                if(card.type == CardType.HIVE)
                {
                    HiveContainer container = card.container as HiveContainer;
                    if(!container)
                    {
                        container = card.previousContainer as HiveContainer;
                    }

                    if(container && container.lane == this)
                        enemiesKilledThisRound++;
                }

            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
