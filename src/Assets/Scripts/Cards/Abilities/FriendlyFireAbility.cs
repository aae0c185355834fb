/*
 * Makes the first troop in its hive lane attack the next one for its power. If there is no second
 * troop, that power goes to the base when canDamageBase is set.
 */
using UnityEngine;
public class FriendlyFireAbility : TriggeredAbility {
  public bool canDamageBase = true;

  public override void Resolve(Card[] targets, int optionalParameter) {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    if(!hc) {
      Debug.LogError("HiveContainer not found", this);
      return;
    }
    Card attacker = hc.lane.NextTroop(null, false);
    // Nothing happens when the lane has no troop.
    if(!attacker) return;
    Card target = hc.lane.NextTroop(attacker, false);
    if(target) {
      target.TakeDamage(attacker, attacker.power, true, false);
      attacker.view.StartCoroutine(attacker.view.AnimateAttack(target.view));
    } else if(canDamageBase) {
      Game.DealBaseDamage(attacker.power);
      attacker.view.StartCoroutine(attacker.view.AnimateAttack(null));
    }
  }
}
