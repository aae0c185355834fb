/*
 * Damages its stored targets. When none are stored, FindTarget picks the first numTargets troops
 * of its hive lane.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class TriggeredDamageAbility : TriggeredAbility {
  public int damage = 2;

  public override void Resolve(Card[] targets, int optionalParameter) {
    // Targets that are already stored are reused instead of searched for again.
    if(this.targets == null || this.targets.Count == 0) {
      FindTarget();
    }
    foreach(Card target in this.targets) {
      target.TakeDamage(card, damage, true, false);
    }
    base.Resolve(this.targets.ToArray(), optionalParameter);
  }

  protected virtual void FindTarget() {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    DivisionLane lane = hc.lane;
    Card target = lane.NextTroop(null, false);
    List<Card> targets = new List<Card>();
    if(target) {
      targets.Add(target);
      // Starts at one because the first troop is already added, so numTargets 3 asks for two more.
      for(int i = 1; i < numTargets; i++) {
        target = lane.NextTroop(target, false);
        if(!target) break;
        targets.Add(target);
      }
    }
    this.targets = targets;
  }
}
