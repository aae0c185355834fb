/*
 * Multiplies the inherited power, HP and armor bonuses by the number of nortec slots in this
 * card's lane whose first card is a troop, and divides them back when the buff is removed.
 */
using UnityEngine;

public class BuffPerTroopAbility : BuffAbility 
{
    private int troopCount = 0;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        HiveContainer container = this.card.container as HiveContainer;
        if(!container)
            container = this.card.previousContainer as HiveContainer;

        DivisionLane lane = container.lane;
        troopCount = 0;
        foreach(LaneSlot slot in lane.nortecSlots) {
            if (slot[0] && slot[0].type == CardType.TROOP)
                ++troopCount;
        }

        // With no troops the bonuses stay as set, and the base resolve receives an empty target
        // array.
        if (troopCount > 0)
        {
            // Example: powerBonus 1 with 3 troops becomes 3, and RemoveBuff divides it back to 1.
            this.powerBonus *= troopCount;
            this.hpBonus *= troopCount;
            this.armorBonus *= troopCount;
        }

        base.Resolve(troopCount > 0 ? new Card[] { card } : new Card[0], optionalParameter);
    }

    protected override void RemoveBuff(Card c)
    {
        base.RemoveBuff(c);

        if (troopCount > 0)
        {
            this.powerBonus /= troopCount;
            this.hpBonus /= troopCount;
            this.armorBonus /= troopCount;
        }
    }
}
