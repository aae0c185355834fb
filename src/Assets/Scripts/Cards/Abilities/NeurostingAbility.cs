/*
 * Brings back the card whose kill notification triggered it. If that card is a troop, it is
 * resurrected and put into this card's container, or the previous one when this card is in limbo.
 * It is then equipped again with the items it had.
 */
using System.Collections.Generic;
using UnityEngine;
public class NeurostingAbility : TriggeredAbility {
  private Card cardKilled;
  public override void Resolve(Card[] targets, int optionalParameter) {
    List<Card> cards = new List<Card>();
    if(card && cardKilled && cardKilled.type == CardType.TROOP) {
      cardKilled.Ressurect(true);
      Troop t = cardKilled as Troop;
      // The list is copied so that each item can be equipped again after the move.
      List<ItemCard> equipments = new List<ItemCard>(t.equipment);
      CardContainer cc = (card.container.type == ContainerType.LIMBO ? card.previousContainer : card.container);
      cc.AddCard(t);
      foreach(ItemCard equipment in equipments) {
        t.Equip(equipment);
      }
      cards.Add(t);
      base.Resolve(cards.ToArray(), optionalParameter);
      cardKilled = null;
    }
  }

  protected override bool OnTriggered(object data, Notification n) {
    if(card.revealed) {
      PhotonView pv = data as PhotonView;
      cardKilled = pv.GetComponent<Card>();
      return base.OnTriggered(data, n);
    }
    return false;
  }

}
