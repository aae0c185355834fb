/*
 * Moves every card in the slot of FindTarget's first troop into the fourth nortec slot. When that
 * slot is occupied, nortec slots 1 to 3 are first shifted into slots 0 to 2. The cards are then
 * added and the damage resolves.
 */
using System.Collections.Generic;
using UnityEngine;
public class PanicSpiderAbility : TriggeredDamageAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    FindTarget();
    if(this.targets != null && this.targets.Count > 0) {
      HiveContainer hc = card.container as HiveContainer;
      if(!hc) hc = card.previousContainer as HiveContainer;
      DivisionLane lane = hc.lane;
      Card chosenTarget = this.targets[0];
      List<Card> cardsToMove = new List<Card>();
      CardContainer cont = chosenTarget.container;
      // Removes from the front until the container is empty, so every card in it is collected.
      while(cont.Count > 0) {
        cardsToMove.Add(cont[0]);
        cont.RemoveCard(cont[0]);
      }
      if(lane.nortecSlots[3][0]) {
        for(int i = 0; i < 3; i++) {
          LaneSlot cStart = lane.nortecSlots[i + 1];
          cStart.ShiftTo(lane.nortecSlots[i]);
        }
      }
      foreach(Card c in cardsToMove) {
        lane.nortecSlots[3].AddCard(c);
      }
      base.Resolve(this.targets.ToArray(), optionalParameter);
    }
  }
}
