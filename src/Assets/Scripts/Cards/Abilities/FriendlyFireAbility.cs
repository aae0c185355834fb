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
    Card fatherDragon = hc.lane.NextTroop(null, false);
    if(!fatherDragon) return;
    Card target = hc.lane.NextTroop(fatherDragon, false);
    if(target) {
      target.TakeDamage(fatherDragon, fatherDragon.power, true, false);
      fatherDragon.view.StartCoroutine(fatherDragon.view.AnimateAttack(target.view));
    } else if(canDamageBase) {
      Game.DealBaseDamage(fatherDragon.power);
      fatherDragon.view.StartCoroutine(fatherDragon.view.AnimateAttack(null));
    }
  }
}
