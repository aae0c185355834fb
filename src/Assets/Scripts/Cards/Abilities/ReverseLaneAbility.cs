/*
 * On the master client, reverses the order of the four nortec slots in its hive lane and drops
 * items other than void mines. The first two troops in the new order become the damage targets.
 * Other clients resolve without rearranging.
 */
using System.Collections.Generic;
using UnityEngine;
public class ReverseLaneAbility : TriggeredDamageAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(PhotonNetwork.isMasterClient) {
      HiveContainer hc = card.container as HiveContainer;
      if(!hc) hc = card.previousContainer as HiveContainer;
      DivisionLane lane = hc.lane;

      // Every slot is emptied before any refill, so no card lands in a slot that still holds its
      // old contents.
      List<Card> n0 = GetCardsAndRemove(lane.nortecSlots[0]);
      List<Card> n1 = GetCardsAndRemove(lane.nortecSlots[1]);
      List<Card> n2 = GetCardsAndRemove(lane.nortecSlots[2]);
      List<Card> n3 = GetCardsAndRemove(lane.nortecSlots[3]);

      AddCards(lane.nortecSlots[0], n3);
      AddCards(lane.nortecSlots[1], n2);
      AddCards(lane.nortecSlots[2], n1);
      AddCards(lane.nortecSlots[3], n0);
      Card nt1 = lane.NextTroop(null, false);
      Card nt2 = lane.NextTroop(nt1, false);
      this.targets.Clear();
      if(nt1) this.targets.Add(nt1);
      if(nt2) this.targets.Add(nt2);
    }
    base.Resolve(targets, optionalParameter);
  }

  private static List<Card> GetCardsAndRemove(LaneSlot laneSlot) {
    List<Card> cards = new List<Card>(laneSlot.cards);
    while(laneSlot.Count > 0) {
      laneSlot.RemoveCard(laneSlot[0]);
    }
    return cards;
  }

  private static void AddCards(LaneSlot laneSlot, List<Card> cards) {
    foreach(Card c in cards) {
      if(c) {
        // Items other than VOID_MINE are skipped, so they stay out of the lane.
        if(c.type == CardType.ITEM && c.id != CardID.VOID_MINE) continue;
        laneSlot.AddCard(c);
      }
    }
  }
}
