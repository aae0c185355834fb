using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// At wrap-up, offers the swap for each division whose lane holds this card's basic troop, one
/// division at a time.
/// </summary>
public class HeroicTroopSwap : TriggeredAbility 
{
    List<Division> possibleDivisions;

    Division currentDivision;

    protected override void Start()
    {
        base.Start();
        NotificationCenter.AddListener(this, Notification.ABILITY_CANCELED);
    }

    public override void Notify(Notification n, object data)
    {
        if (n == Notification.ABILITY_CANCELED)
        {
            object[] info = (object[])data;
            Card card = ((PhotonView)info[0]).GetComponent<Card>();
            if (card != this.card)        //Not our card
                return;

            int cancelIndex = (int)info[1];

            //Invalid index
            if (cancelIndex < 0 || cancelIndex >= card.triggeredAbilities.Count)
                return;

            Ability cancelledAbility = card.triggeredAbilities[cancelIndex];
            // Cancelling moves on to the next candidate division. When none remain, the owner is
            // reset.
            if (cancelledAbility == this)   //our ability was cancelled, lets go back to PHASE
            {
                TriggerAbility();
            }
        }
        else
            base.Notify(n, data);
    }

    protected override bool OnTriggered(object data, Notification n)
    {
        //The PHASE_STARTED gets auto-sent with this triggered
        //lets ignore the autosend and send it from GameWrapUp
        if (n == Notification.PHASE_STARTED)
        {
            GamePhase phase = (GamePhase)(int)data;
            if (phase == GamePhase.WRAP_UP)
            {
                //If we already went through the cycle, remove the listener and return
                if (card.Owner != null && possibleDivisions == null)
                {
                    NotificationCenter.RemoveListener(this);
                    return false;
                }

                // Candidates are rebuilt from orderedDivisions, so divisions are offered in that
                // order.
                possibleDivisions = new List<Division>();

                CardID baseTroopID = card.id.GetBasicTroop();

                foreach (Division d in Game.instance.orderedDivisions)
                {
                    Card troop = CheckLane(d.lane, baseTroopID);

                    if (troop)
                        possibleDivisions.Add(d);
                }

                return TriggerAbility();
            }
        }
        return false;
    }

    bool TriggerAbility()
    {
        // An empty list ends the cycle. Owner and state reset so a later wrap-up can start fresh.
        if (possibleDivisions.Count <= 0)
        {
            //reset the owner to null
            card.Owner = null;

            //No possible divisions, reset state
            currentDivision = null;
            possibleDivisions = null;
            return false;
        }

        currentDivision = possibleDivisions[0];
        possibleDivisions.RemoveAt(0);

        //Enable card, make sure its owner is reset
        card.Owner = currentDivision;
        card.view.Enabled = true;
        card.view.interactable = true;

        // Fires the base trigger as a wrap-up phase start, bypassing this override's phase checks.
        return base.OnTriggered(GamePhase.WRAP_UP, Notification.PHASE_STARTED);
    }

    public override void StartAbility()
    {
        base.StartAbility();

        // In solo play the view turns to the division being offered.
        if (Game.soloPlay)
            GameController.instance.RotateDivisions(currentDivision, 0.75f);
    }

    Card CheckLane(DivisionLane lane, CardID baseTroop)
    {
        Card card = null;
        // Only the first four troops in the lane are checked.
        for (int i = 0; i < 4; ++i)
        {
            card = lane.NextTroop(card);
            if (!card)                      //No troop found
                break;

            if (card.id == baseTroop)
                return card;
        }

        return null;
    }

    public override bool CanTarget(Card card)
    {
        //The troop to swap has to be on the same division
        if (card.owner != this.card.owner)
            return false;

        //The troop to swap has to be the basic troop
        if (card.id != this.card.id.GetBasicTroop())
            return false;

        return base.CanTarget(card);
    }


    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            Troop troop = targets[0] as Troop;

            if (!troop)
            {
                Debug.LogError("target[0] should be a Troop " + targets[0]);
                return;
            }

            // Copied before the troop is trashed, so the loop below does not walk the troop's own
            // list.
            List<ItemCard> equipment = new List<ItemCard>(troop.equipment);

            CardContainer handContainer = this.card.owner.hand;

            // The trashed troop's items and this card end up in the owner's hand.
            troop.Trash(null, true);

            //Move the troop's equipment to the hand

            foreach (ItemCard ic in equipment)
            {
                handContainer.AddCard(ic);
            }

            //Move this card to the owner's hand
            handContainer.AddCard(this.card);

            possibleDivisions = null;
            currentDivision = null;
        }
        // The listener is removed on every client after a swap, ending the cycle.
        NotificationCenter.RemoveListener(this);

        base.Resolve(targets, optionalParameter);
    }
}
