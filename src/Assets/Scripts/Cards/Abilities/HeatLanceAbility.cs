/*
 * On the master client, cancels the first target's reveal, deals damage to it and trashes this
 * card; it can target only hive cards in the same lane as this card's slot.
 */
using UnityEngine;

public class HeatLanceAbility : Ability 
{
    public int damage = 3;
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            targets[0].revealCanceled = true;
            targets[0].TakeDamage(card, damage, true, false);
            card.Trash();
        }

        base.Resolve(targets, optionalParameter);
    }

    public override bool CanTarget(Card card)
    {
        if (!base.CanTarget(card))
            return false;

        // Targeting fails while this card is not in a lane slot.
        LaneSlot slot = this.card.container as LaneSlot;
        if (!slot)
            return false;

        DivisionLane myLane = slot.lane;
        HiveContainer container = card.container as HiveContainer;
        if (!container)
            return false;

        return myLane == container.lane;
    }
}
