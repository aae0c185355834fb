/*
 * On the master client, deals each target other than its own card damage equal to that target's
 * current hp plus its armor value.
 */
using UnityEngine;
public class KillAbility : TriggeredAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(PhotonNetwork.isMasterClient) {
      foreach(Card target in targets) {
        if(target != card) {
          target.TakeDamage(card, target.currentHP + target.armorValue, false, false);
        }
      }
    }
    base.Resolve(targets, optionalParameter);
  }
}
