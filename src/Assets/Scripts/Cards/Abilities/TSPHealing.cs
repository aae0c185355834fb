/*
 * Healing item that heals by half its equipped troop's hp, rounded up, after which the master
 * client trashes the item.
 */
using UnityEngine;

public class TSPHealing : Healing {
  public override void Resolve(Card[] targets, int optionalParameter) {
    ItemCard item = card as ItemCard;
    // Half of hp, rounded up: hp 5 gives ceil(2.5) = 3.
    healingAmount = Mathf.CeilToInt(item.equipee.hp / 2f);

    base.Resolve(targets, optionalParameter);
    if (PhotonNetwork.isMasterClient) {
      item.Trash(null, false);
    }
  }
}
