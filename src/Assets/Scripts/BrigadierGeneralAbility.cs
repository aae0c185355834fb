/*
 * A DmgOnTrigger whose damage equals the card's current power at the moment it procs. Its
 * resolution also applies a fresh ajaxBuff copy to every other troop in the nortec slots of its
 * lane.
 */
using UnityEngine;

using System.Collections.Generic;
using ExtensionMethods;

public class BrigadierGeneralAbility : DmgOnTrigger
{
    public BuffAbility ajaxBuff;
    BuffAbility buff;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        // The base runs first with the original targets, and the buff targets are gathered only
        // afterwards.
        base.Resolve(targets, optionalParameter);
        var slot = card.container as LaneSlot;
        if(!slot)
        {
            slot = card.previousContainer as LaneSlot;
        }
        if(!slot)
        {
            return;
        }
        var newTargets = new List<Card>();

        // Fetch the other nortec troops in our lane
        foreach (var lslot in slot.lane.nortecSlots)
        {
            foreach(var foundcard in lslot)
            {
                if(foundcard.type == CardType.TROOP && foundcard != card)
                {
                    newTargets.Add(foundcard);
                }
            }
        }
        
        targets = newTargets.ToArray();
        buff = Instantiate(ajaxBuff);
        buff.card = card;
        buff.autoDestroy = true;

        buff.Resolve(targets, optionalParameter);
    }

    protected override bool ProcHandler(ProcCtx ctx)
    {
        // Set just before the base handler so the hit uses current power. Example: power 3 deals
        // 3.
        damage = card.power;

        return base.ProcHandler(ctx);
    }
}
