/*
 * Triggered ability that, on the master client, heals every resolved target by healingAmount
 * credited to this card, logging each heal before passing to the base.
 */
using UnityEngine;

public class TriggeredHeal : TriggeredAbility {
  public int healingAmount;

  public override void Resolve(Card[] targets, int optionalParameter) {
    if (PhotonNetwork.isMasterClient) {
      foreach(Card target in targets) {
        Debug.Log("Healing " + target + " for " + healingAmount);
        target.Heal(healingAmount, card);
      }
    }
    base.Resolve(targets, optionalParameter);
  }
}
