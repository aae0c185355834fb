using UnityEngine;

using System.Collections.Generic;
using ExtensionMethods;

public class CharonDmgTrigger : DmgOnTrigger
{
    /// <summary>
    /// Targets come from the equipee. In a lane slot, the target is the lane's hive card at index
    /// 1. In a hive container, it is the next troop after its last combat's nortec card.
    /// </summary>
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        var wantedCard = (card as ItemCard).equipee;
        var laneSlot = wantedCard.container as LaneSlot;

        List<Card> newTargets = new List<Card>();
        if (laneSlot)
        {
            // Check for the hive card
            if (laneSlot.lane.hiveLane[1])
            {
                newTargets.Add(laneSlot.lane.hiveLane[1]);
            }
        }
        else
        {
            // Previous card will either be us or the attacking card, second is either the attacker or the card before them
            var hive = wantedCard.container as HiveContainer;
            var next = hive.lane.NextTroop(wantedCard.lastCombat.nortecCard, false);
            if (next)
            {
                newTargets.Add(next);
            }
        }

        // Nothing resolves when no target is found.
        if (newTargets.Count > 0)
        {
            base.Resolve(newTargets.ToArray(), optionalParameter);
        }
    }

    protected override bool ProcHandler(ProcCtx ctx)
    {
        // Fires only when a hit leaves excessDamage.
        if (ctx.excessDamage > 0)
        {
            return base.ProcHandler(ctx);
        }
        return false;
    }
}
