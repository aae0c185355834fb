/*
 * Buff ability that, on the master client, heals each target by healAmount credited to this card
 * before the base buff runs.
 */
using UnityEngine;

public class Stimpack : BuffAbility {
  public int healAmount = 1;

  public override void Resolve(Card[] targets, int optionalParameter) {
    if (PhotonNetwork.isMasterClient) {
      foreach(Card target in targets) {
        target.Heal(healAmount, card);
      }
    }
    base.Resolve(targets, optionalParameter);
  }
}
