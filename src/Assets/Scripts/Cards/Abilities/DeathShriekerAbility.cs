/*
 * Damages the card that set it off. OnTriggered records a troop, or the troop an item is equipped
 * to. Resolve then passes only that card to the base damage and ignores its own targets.
 */
using System;

public class DeathShriekerAbility : DmgOnTrigger {
  Card cardToDamage;
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(cardToDamage) {
      base.Resolve(new Card[] { cardToDamage }, optionalParameter);
    }
    // Cleared even when nothing was recorded, so a Resolve without a fresh trigger damages
    // nothing.
    cardToDamage = null;
  }


  protected override bool OnTriggered(System.Object data, Notification n) {
    if(!card.revealed) { return false; }
    if(card.IsDead)    { return false; }
    object[] objs = (object[])data;
    Card target = (objs[0] as PhotonView).GetComponent<Card>();
    int i = (int)objs[1];
    if(i != -1) {
      UnityEngine.Debug.Log("Not a active ability");
      return false;
    }
    if(target.type == CardType.TROOP) {
      cardToDamage = target;
      base.OnTriggered(data, n);      
    } else if(target.type == CardType.ITEM) {
      cardToDamage = (target as ItemCard).equipee;
      base.OnTriggered(data, n);
    }
    return false;
  }
}
