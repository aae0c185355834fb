/*
 * On resolve, this collects every troop in the nortec slots of the lane the card is in, or was
 * last in, and applies a fresh copy of ajaxBuff to them. It then records the use through the base
 * Resolve with the same targets.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;

public class AjaxAbility : TriggeredAbility
{

    /// <summary>
    /// Cached by the first resolution and never refreshed, so later resolutions keep using that
    /// first lane.
    /// </summary>
    LaneSlot slot;
    public BuffAbility ajaxBuff;

    BuffAbility buff;
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        // Once exhausted, the ability does nothing, not even the base bookkeeping.
        if (Exhausted) return;
        if (!slot)
        {
            slot = card.container as LaneSlot;
            if (!slot)
            {
                slot = card.previousContainer as LaneSlot;
            }
        }
        if (!slot) return;
        var newTargets = new List<Card>();

        foreach (var lslot in slot.lane.nortecSlots)
        {
            foreach (var foundcard in lslot)
            {
                if (foundcard.type == CardType.TROOP)
                {
                    newTargets.Add(foundcard);
                }
            }
        }

        // Each resolution makes its own buff instance. autoDestroy lets that instance remove
        // itself once its buffs end.
        buff = Instantiate(ajaxBuff);
        buff.card = card;
        buff.autoDestroy = true;
        buff.Resolve(newTargets.ToArray(), optionalParameter);
        base.Resolve(newTargets.ToArray(), optionalParameter);
    }
}
