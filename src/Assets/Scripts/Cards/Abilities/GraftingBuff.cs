/*
 * Gives bonus as power when optionalParameter is 0 and as HP otherwise, and can target only troops
 * that carry an item with the GRAFT trait.
 */
using UnityEngine;

public class GraftingBuff : BuffAbility 
{
    public int bonus = 0;

	public override void Resolve(Card[] targets, int optionalParameter)
    {
        // Example: bonus 2 with parameter 1 gives hpBonus 2 and powerBonus 0.
        if (optionalParameter == 0)
        {
            powerBonus = bonus;
            hpBonus = 0;
        }
        else
        {
            hpBonus = bonus;
            powerBonus = 0;
        }

        base.Resolve(targets, optionalParameter);
    }

    public override bool CanTarget(Card card)
    {
        if (card.type != CardType.TROOP)
            return false;

        Troop t = card as Troop;
        foreach(ItemCard ic in t.equipment) {
            if (ic.traits.Contains(ItemTrait.GRAFT))
                return base.CanTarget(card);
        }

        return false;
    }
}
