/*
 * Deals damage to every card in the next extraTargets troop containers after the given target in
 * this card's lane, and optionally to that target too. A damage value of 0 means the card's power
 * is used.
 */
using UnityEngine;
using System.Collections.Generic;

public class CleaveAbility : TriggeredAbility 
{
    public int damage = 0;
    public bool hitsFirstTarget = false;
    public int extraTargets = 1;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Card target = targets[1];

        DivisionLane lane = (card.container as HiveContainer).lane;

        List<Card> extraTargetsInLane = new List<Card>();

        int damage = this.damage;
        if (damage == 0)
            damage = this.card.power;

        if (this.hitsFirstTarget)
            extraTargetsInLane.Add(target);

        // Each step moves on from the last troop found and stops early when the lane runs out of
        // troops.
        for (int i = 0; i < extraTargets; ++i)
        {
            target = lane.NextTroop(target);

            if (!target)    //No more troops
                break;

            extraTargetsInLane.AddRange(target.container.cards);
        }

        foreach (Card t in extraTargetsInLane)
        {
            t.TakeDamage(card, damage, true, false);
        }

        base.Resolve(extraTargetsInLane.ToArray(), optionalParameter);
    }
}
