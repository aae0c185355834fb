/*
 * Burns the first troop in its hive lane. ProcHandler checks that the lane has a troop, hands the
 * card to the lane's division and announces the trigger to all clients. CanTarget limits choices
 * to cards in lane slots of that same lane.
 */
using System;
using UnityEngine;

public class EaterOfHopeAbility : TriggeredAbility {

  private DivisionLane lane;

  public override void Resolve(Card[] targets, int optionalParameter) {
    targets[0].Burn();
    base.Resolve(targets, optionalParameter);
  }

  protected override bool ProcHandler(ProcCtx ctx) {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    // Cached so that CanTarget, which fills the lane only when it is unset, checks against the
    // same lane.
    lane = hc.lane;
    
    Card target = lane.NextTroop(null, false);
    while(target && target.type != CardType.TROOP) {
      target = lane.NextTroop(target, false);
    }
    if(!target) {
      return false;
    }

    card.Owner = lane.Division;
    NotificationCenter.NetAnnounce(Notification.ABILITY_TRIGGERED, card, this.Index, PhotonTargets.All);
    return true;
  }

  public override bool CanTarget(Card card) {
    if(!lane) {
      HiveContainer hc = this.card.container as HiveContainer;
      if(!hc) hc = this.card.previousContainer as HiveContainer;
      lane = hc.lane;
    }
    LaneSlot ls = card.container as LaneSlot;
    if(!ls || ls.lane != lane) {
      return false;
    }
    return base.CanTarget(card);
  }
}
