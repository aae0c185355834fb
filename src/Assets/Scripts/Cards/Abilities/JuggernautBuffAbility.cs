/*
 * Buffs the first target, and lets a trigger through only when the notification is about its own
 * revealed card.
 */
using UnityEngine;

public class JuggernautBuffAbility : BuffAbility {
  
  public override void Resolve(Card[] targets, int optionalParameter) {
    base.Resolve(new Card[] { targets[0] }, optionalParameter);
  }

  protected override bool OnTriggered(object data, Notification n) {
    if(!card.revealed) { return false; }
    PhotonView pv = data as PhotonView;
    return pv.GetComponent<Card>() == card ? base.OnTriggered(data, n) : false;
  }
}
