/*
 * An aura buff that never resolves; it applies while its card is deployed instead. StartEffect
 * runs on reveal, or when the card is added while already revealed. It buffs every card in the
 * lane's nortec slots, or in the card's own container when that isn't a lane slot.
 * ContainerChangeHandler buffs cards that arrive later and unbuffs cards that leave. The deployed
 * flag stops a second application and is cleared when the card itself leaves.
 */
using UnityEngine;

using ExtensionMethods;


public class ContinuousBuff : BuffAbility
{
    /// <summary>
    /// True between StartEffect and the card's removal from a watched container.
    /// </summary>
    bool deployed = false;
    /// <summary>
    /// When false, the card carrying the aura is skipped.
    /// </summary>
    public bool buffsSelf = true;
    void Awake()
    {
        // Subscribes to every nortec slot and hive lane of the lanes present at Awake.
        var lanes = FindObjectsOfType<DivisionLane>();
        foreach(var l in lanes)
        {
            foreach(var slot in l.nortecSlots)
            {
                slot.OnChange += ContainerChangeHandler;
            }
            l.hiveLane.OnChange += ContainerChangeHandler;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Revealing the card starts the aura, and the handler returns true.
        card.OnBeforeReveal += (ctx) =>
        {
            StartEffect();
            return true;
        };
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Debug.LogWarning(this + ": ContinuousBuffs should never resolve!");
    }

    protected virtual void ContainerChangeHandler(CardContainer container, Card c, ContainerOperation op)
    {
        // The card itself leaving clears every buff, while a buffed card leaving loses only its
        // own buff.
        if (op == ContainerOperation.REMOVED)
        {
            if (c == card)
            {
                deployed = false;
                ClearBuff();
            }
            else if(buffedCards.Contains(c))
            {
                RemoveBuff(c);
            }
        }

        if (op == ContainerOperation.ADDED)
        {
            if (c == card)
            {
                // An unrevealed card waits for the reveal hook in Start.
                if (!card.revealed)
                {
                    return;
                }
                StartEffect();
            }
            else
            {
                if (deployed)
                {
                    // A card entering a lane slot is buffed only if that slot is on the same lane
                    // as this card. A card entering any other watched container is buffed only if
                    // it is this card's container.
                    var slot = container as LaneSlot;
                    if (slot)
                    {
                        var cslot = this.card.container as LaneSlot;
                        if (slot && cslot && slot.lane == cslot.lane)
                        {
                            // The containers are on the same board/division.
                            Buff(c);
                        }
                        
                    }
                    else if (card.container == container)
                    {
                        Buff(c);
                    }

                }
            }

        }
    }

    protected virtual void StartEffect()
    {
        // Guards against a double application when both the reveal and the container events fire.
        if (deployed) return;
        deployed = true;
        var container = card.container;
        var slot = container as LaneSlot;
        if (!slot)
        {
            // Outside a lane slot, the aura covers only the card's own container.
            foreach(var c in container)
            {
                if(!buffsSelf && c == card)
                {
                    continue;
                }
                Buff(c);
            }
            return;
        }
        foreach (var lslot in slot.lane.nortecSlots)
        {
            foreach (var c in lslot)
            {
                if (!buffsSelf && c == card)
                {
                    continue;
                }
                Buff(c);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes from the lanes found at destroy time.
        foreach(var l in FindObjectsOfType<DivisionLane>())
        {
            foreach(var slot in l.nortecSlots)
            {
                slot.OnChange -= ContainerChangeHandler;
            }
            l.hiveLane.OnChange -= ContainerChangeHandler;
        }
    }

}
