/*
 * Ability is a card's activatable ability: it holds the targeting rules, the use limits and an
 * optional AbilityEffect. A play starts locally with Play, which stores the chosen targets and
 * hands them to card.PlayAbility. Resolve then counts the use. On the Photon master client only,
 * it also fires the card's effect, logs the play and trashes single-use items. CanBePlayed and
 * CanTarget decide what the local player may do, and Exhausted compares the counters with their
 * limits. State and LoadState capture and restore the two counters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExtensionMethods;

public class Ability : MonoBehaviour
{
    [TextArea(2, 5)]
    public string targettingText;
    /// <summary>
    /// A limit of zero or less means unlimited, because Exhausted only checks a limit that is above
    /// zero.
    /// </summary>
    public int usesPerRound;
    public int usesPerGame;
    public Card card;
    /// <summary>
    /// CanBePlayed refuses while Game.Wave is below this value.
    /// </summary>
    public int playableWave = 1;
    public List<GamePhase> playablePhases = new List<GamePhase>();
    public List<CardType> targetTypes = new List<CardType>();
    /// <summary>
    /// By default only cards sitting in a lane container can be targeted.
    /// </summary>
    public List<ContainerType> targetContainers = new List<ContainerType>() { ContainerType.LANE };

    /// <summary>
    /// Resolve increments both counters, and LoadState overwrites them.
    /// </summary>
    public int usesThisRound;
    public int usesThisGame;

    /// <summary>
    /// Used only for troop cards: true means usable from the hand, false means usable from a lane.
    /// </summary>
    public bool playedFromHand;

    public int numTargets = 1;
    public bool targetMustBeRevealed;

    /// <summary>
    /// Play, PrePlay and Resolve replace this list each time, and Resolve sets it back to null when
    /// it finishes.
    /// </summary>
    public List<Card> targets = new List<Card>();
    /// <summary>
    /// Lets the ability be played during the REVEAL step of combat, which CanBePlayed otherwise
    /// blocks.
    /// </summary>
    public bool answersReveal;

    public bool mandatory;

    public bool optionalResolution;
    public string resolutionQuestion;
    public string[] resolutionAnswers;

    public bool numericResolution;
    public bool allowSameTargets;
    public bool targetSameLane;
    public bool optionalTargets;
    public AbilityEffect fx;

    /// <summary>
    /// Snapshot of the two use counters, compared with Equals and restored through LoadState.
    /// </summary>
    [System.Serializable]
    public class State : System.IEquatable<State>
    {
        public int usesThisRound;
        public int usesThisGame;

        public State(Ability a)
        {
            // A null ability or a UniversalTraitBuff leaves both counters at zero.
            if (a && !(a is UniversalTraitBuff))
            {
                usesThisRound = a.usesThisRound;
                usesThisGame = a.usesThisGame;
            }
        }

        /// <summary>
        /// Only the two counters are compared, and a null argument gives false.
        /// </summary>
        public bool Equals(State other)
        {
            if (other == null) return false;
            return usesThisGame == other.usesThisGame && usesThisRound == other.usesThisRound;
        }
    }

    /// <summary>
    /// s is dereferenced directly, so it must not be null.
    /// </summary>
    public virtual void LoadState(State s)
    {
        usesThisGame = s.usesThisGame;
        usesThisRound = s.usesThisRound;
    }

    void Awake()
    {
        // fx is optional, and an ability without one plays no visual effect.
        if (fx)
        {
            fx.Initialize();
        }
    }

    // Called from the hand, lane or item.
    public void Play(Card[] targets = null, int optionalParameter = 0)
    {
        // Copies the array into a new list, so later changes to the caller's array don't touch the
        // stored targets.
        if (targets != null)
        {
            this.targets = new List<Card>(targets);
        }
        else
        {
            this.targets = null;
        }
        card.PlayAbility(this, optionalParameter);
    }

    public void PlayEffect()
    {
        if (fx)
        {
            fx.Play(targets, card);
        }
    }

    /// <summary>
    /// Swaps in a different target list just for this one effect and then puts the stored list
    /// back, so the pending targets survive the call.
    /// </summary>
    public void PlayEffect(List<Card> targets)
    {
        var tmp = this.targets;
        this.targets = targets;
        PlayEffect();
        this.targets = tmp;
    }

    /// <summary>
    /// Records the targets the same way Play does, but doesn't pass the play on to the card.
    /// </summary>
    public virtual void PrePlay(Card[] targets = null)
    {
        if (targets != null)
        {
            this.targets = new List<Card>(targets);
        }
        else
        {
            this.targets = null;
        }
    }

    public virtual void CancelTargeting()
    {
        targets = null;
    }

    // Called from the Card on all clients.
    public virtual void Resolve(Card[] targets, int optionalParameter)
    {
        if (targets != null)
        {
            this.targets = new List<Card>(targets);
        }
        else
        {
            this.targets = null;
        }
        // Counting happens before the master-only block, so every client's counters move together
        // and Exhausted agrees everywhere.
        usesThisRound++;
        usesThisGame++;
        Debug.Log("Ability resolving: " + this.name, this);
        // The effect, the log line and the trashing run only on the master, so each happens once
        // across the network.
        if (PhotonNetwork.isMasterClient)
        {
            card.PlayAbilityEffect(this);
            if (card.type != CardType.HIVE)
            {
                var lm = "" + (card.Owner ? card.Owner.title : "(no owner)") + " played " + card.title + "'s ability";
                if (targets != null && targets.Length > 0)
                {
                    lm += " on " + targets[0].title + ".";
                }
                Debug.Log(lm);
            }
            // After use, an item that is neither equipment nor deployable is trashed. The cast
            // assumes every ITEM card is an ItemCard.
            if (card.type == CardType.ITEM)
            {
                var item = card as ItemCard;
                if (!item.IsEquipment && !item.isDeployable)
                {
                    card.Trash(null, false);
                }
            }
        }
        // Clearing the list means a later PlayEffect without arguments sees null targets.
        this.targets = null;
    }

    /// <summary>
    /// The checks run in order and the first one that fails returns false. Example: a troop with
    /// playedFromHand false that is still in the hand gets past the general checks, matches neither
    /// troop branch and returns false. Cards that are neither troop nor hive nor item return true
    /// once the general checks pass.
    /// </summary>
    public virtual bool CanBePlayed
    {
        get
        {
            // base it off if it's current controller versus current combat turn

            if (Player.Ready) return false;
            // Only one ability can be mid-targeting at a time, and the one currently targeting
            // still passes this check.
            if (GameController.targetingAbility != null && GameController.targetingAbility != this)
            {
                return false;
            }
            if (this.card.type == CardType.HIVE)
            {
                return false;
            }
            // A card not owned by the active division can be played only in solo play.
            if (!card.Owner || card.Owner != Division.activeDivision)
            {
                if (!Game.soloPlay)
                {
                    return false;
                }
            }
            if (Game.Wave < playableWave)
            {
                return false;
            }
            if (!playablePhases.Contains(Game.currentPhase))
            {
                return false;
            }
            if (Exhausted)
            {
                return false;
            }

            // During combat, only the REVEAL, REACTION and COMBAT_START steps allow play, and
            // REVEAL also needs answersReveal.
            if (Game.currentPhase == GamePhase.COMBAT && Game.combatPhase != CombatPhase.REVEAL && Game.combatPhase != CombatPhase.REACTION && Game.combatPhase != CombatPhase.COMBAT_START)
            {
                return false;
            }
            if(Game.currentPhase == GamePhase.COMBAT && Game.combatPhase == CombatPhase.REVEAL && !answersReveal)
            {
                return false;
            }
            // Same-lane abilities can be played only while the card's owner is the current
            // division.
            if (targetSameLane && Game.instance.CurrentDivision != card.owner)
            {
                return false;
            }
            if (!card.container)
            {
                return false;
            }
            // Troops use playedFromHand to choose between hand and lane. Equipment items are used
            // from a lane and other items from the hand. Any other location returns false.
            if (this.card.type == CardType.TROOP || this.card.type == CardType.ITEM)
            {
                if (this.card.type == CardType.TROOP)
                {
                    if (playedFromHand && card.container.type == ContainerType.HAND)
                    {
                        return true;
                    }
                    else if (!playedFromHand && card.container.type == ContainerType.LANE)
                    {
                        return true;
                    }
                }
                if (this.card.type == CardType.ITEM)
                {
                    var item = this.card as ItemCard;
                    if (item.IsEquipment)
                    {
                        if (item.container.type == ContainerType.LANE)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (item.container.type == ContainerType.HAND)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }
    }

    public virtual bool Exhausted
    {
        get
        {
            // Example: usesPerRound 1 and usesThisRound 1 give true. usesPerRound 0 never exhausts
            // the round limit, though usesPerGame can still do so.
            return (usesPerRound > 0 && usesThisRound >= usesPerRound) || (usesPerGame > 0 && usesThisGame >= usesPerGame);
        }
    }

    /// <summary>
    /// The parameter card is the candidate target, and this.card is the card that owns the ability.
    /// With targetSameLane, our card must be in a LaneSlot (or have just left one), and the target
    /// must be in a HiveContainer on that same lane.
    /// </summary>
    public virtual bool CanTarget(Card card)
    {
        if (targetMustBeRevealed)
        {
            if (!card.revealed)
            {
                return false;
            }
        }
        if (!card.container)
        {
            return false;
        }
        if (targetSameLane)
        {
            var ourLane = this.card.container as LaneSlot;
            if (!ourLane)
            {
                ourLane = this.card.previousContainer as LaneSlot;
            }
            if (!ourLane)
            {
                return false;
            }
            var theirHiveContainer = card.container as HiveContainer;
            if (!theirHiveContainer)
            {
                return false;
            }
            if (theirHiveContainer.lane != ourLane.lane)
            {
                return false;
            }
        }
        return targetTypes.Contains(card.type) && targetContainers.Contains(card.container.type);
    }

    /// <summary>
    /// Position in the card's triggeredAbilities list, or -1 if the ability isn't in it.
    /// </summary>
    public int Index
    {
        get
        {
            return card.triggeredAbilities.IndexOf(this);
        }
    }

    /// <summary>
    /// For a division card whose ability isn't in triggeredAbilities, the index comes from the
    /// division's own list instead. divisionAbility tells the caller which list the index refers
    /// to.
    /// </summary>
    public void GetAbilityIndex(out int index, out bool divisionAbility)
    {
        index = card.triggeredAbilities.IndexOf(this);
        if (index < 0 && card.type == CardType.DIVISION)
        {
            var div = card as Division;
            index = div.IndexOfAbility(this);
            divisionAbility = true;
        }
        else
        {
            divisionAbility = false;
        }
    }

    /// <summary>
    /// Hook that returns the value unchanged, for subclasses to adjust a numeric answer.
    /// </summary>
    public virtual int UpdateNumericResolution(int value)
    {
        return value;
    }

    /// <summary>
    /// Guarantees an empty, non-null target list before targeting starts.
    /// </summary>
    public virtual void StartAbility()
    {
        if (targets == null) targets = new List<Card>();
        targets.Clear();
    }
    
}
