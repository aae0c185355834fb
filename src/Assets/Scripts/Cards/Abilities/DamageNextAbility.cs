/*
 * Damages the next troop after the killed card (the second target) in its lane by the killed
 * card's power, dealt on the master client.
 */
using UnityEngine;

public class DamageNextAbility : TriggeredAbility 
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Card killedCard = targets[1];

        LaneSlot slot = killedCard.container as LaneSlot;
        // The killed card may already have left its slot, so the previous container is checked.
        if (!slot)
            slot = killedCard.previousContainer as LaneSlot;

        if (!slot)
        {
            Debug.LogError("Cant find killed card's slot");
            return;
        }

        Card nextTroop = slot.lane.NextTroop(killedCard);
        if (!nextTroop)
        {
            Debug.Log("No card to damage");
            return;
        }

        //Damage next card
        if(PhotonNetwork.isMasterClient)
            nextTroop.TakeDamage(killedCard, killedCard.power, true, false);

        base.Resolve(new Card[] { nextTroop }, optionalParameter);
    }
}
