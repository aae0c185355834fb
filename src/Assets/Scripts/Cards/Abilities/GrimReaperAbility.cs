/*
 * Triggers its damage only when the killed card is a troop from a lane slot in the same lane as
 * this card's slot.
 */
using UnityEngine;

public class GrimReaperAbility : DmgOnTrigger 
{
    protected override bool OnTriggered(object data, Notification n)
    {
        LaneSlot thisSlot = card.container as LaneSlot;
        if (!thisSlot)
            return false;

        //The killed card.
        Card c = ((PhotonView)data).GetComponent<Card>();

        if (!c)
            return false;

        if (c.type != CardType.TROOP)
            return false;

        LaneSlot otherSlot = c.container as LaneSlot;
        // A killed troop may already have left its slot, so the previous container is used.
        if (!otherSlot)
            otherSlot = c.previousContainer as LaneSlot;

        if (!otherSlot)
            return false;

        if (otherSlot.lane != thisSlot.lane)
            return false;

        return base.OnTriggered(data, n);
    }
}
