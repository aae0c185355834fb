/*
 * Multiplies its base damage by one plus the number of nortec slots whose first card is a living
 * troop. For example, 2 damage with three such troops deals 8.
 */
using UnityEngine;
public class PlagueFlyAbility : TriggerBaseDmg {
  private int originalDmg;

  private void Awake() {
    originalDmg = damage;
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    // Reset first so the multiplier never compounds across resolves.
    damage = originalDmg;
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    DivisionLane lane = hc.lane;
    int mod = 1;
    foreach(LaneSlot ls in lane.nortecSlots) {
      if(ls[0] && ls[0].type == CardType.TROOP && ls[0].IsAlive) mod += 1;
    }
    damage *= mod;
    base.Resolve(targets, optionalParameter);
  }

}
