/*
 * Swaps the cards of two lane slots on the master client, so the first target's slot gets the
 * second target's card and the second slot gets the first's. Targeting keeps the second pick in
 * the same lane as the first.
 */
using UnityEngine;

public class SlotSwitcher : Ability {
  public override void Resolve(Card[] targets, int optionalParameter) {
    if (PhotonNetwork.isMasterClient) {
      LaneSlot nortecSlot = targets[0].container as LaneSlot;
      LaneSlot troopSlot = targets[1].container as LaneSlot;

      // The first slot's card is taken out before the other card is added, and is kept in a local
      // so it can be placed in the second slot.
      Card nortec = nortecSlot[0];
      nortecSlot.RemoveCard(nortec);

      nortecSlot.AddCard(troopSlot[0]);

      troopSlot.AddCard(nortec);
    }

    base.Resolve(targets, optionalParameter);
  }

  public override bool CanTarget(Card card) {
    // With no target chosen yet, any card the base accepts is allowed.
    if (targets.Count < 1) {
      return base.CanTarget(card);
    }
    if (base.CanTarget(card)) {
      DivisionLane lane1 = (targets[0].container as LaneSlot).lane;
      DivisionLane lane2 = (card.container as LaneSlot).lane;
      return lane1 == lane2;
    }
    return false;
  }
}
