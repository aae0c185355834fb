/*
 * Deals its positive damage to the base, then resolves on the second target only.
 */
using UnityEngine;
public class TriggerBaseDmg : TriggeredAbility {

  public int damage;
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(damage > 0) {
      if(fx) fx.PlayOnBase(card);
      Game.DealBaseDamage(damage);
    }
    base.Resolve(new Card[] { targets[1] }, optionalParameter);
  }
}
