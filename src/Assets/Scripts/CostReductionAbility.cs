/*
 * A buff that also lowers each buffed card's cost by costReduction and raises it again on removal.
 * Example: cost 3 with reduction 1 becomes 2, then goes back to 3.
 */
using System;
using ExtensionMethods;
using UnityEngine;

public class CostReductionAbility  : BuffAbility
{
    public int costReduction = 1;

    protected override void Buff(Card c)
    {
        base.Buff(c);
        c.cost -= costReduction;
    }

    protected override void RemoveBuff(Card c)
    {
        // Checked before base.RemoveBuff takes the card out of buffedCards, so the cost is
        // restored only for a card still recorded.
        if(buffedCards.Contains(c))
        {
            c.cost += costReduction;
        }
        base.RemoveBuff(c);
    }
}
