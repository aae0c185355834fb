/*
 * Deals damage to the first two troops that NextTroop finds in its hive lane, with the second
 * argument true, and then resolves on them.
 */
using System.Collections.Generic;
using UnityEngine;
public class SporeLauncherAbility : TriggeredAbility {
  public int damage = 3;
  public override void Resolve(Card[] targets, int optionalParameter) {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    DivisionLane lane = hc.lane;
    Card target1 = lane.NextTroop(null, true);
    List<Card> targetz = new List<Card>();
    // A second troop is sought only after a first one is found, so an empty lane gives no targets.
    if(target1) {
      targetz.Add(target1);
      Card target2 = lane.NextTroop(target1, true);
      if(target2) {
        targetz.Add(target2);
      }
    }
    foreach(Card target in targetz) {
      target.TakeDamage(card, damage, true, false);
    }
    base.Resolve(targetz.ToArray(), optionalParameter);
  }
}
