/*
 * Equips its item card to each target and watches those targets. A watched card takes
 * damageOnAttack whenever it attacks and damageOnAdvancement whenever it advances. The item keeps
 * the equipment trait until every watched card has been killed or burned. Listeners are registered
 * in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class InfernoGrenadeAbility : DirectDamage, IEventListener {
  public int damageOnAttack = 1;
  public int damageOnAdvancement = 1;

  List<Card> watchedCards = new List<Card>();
  private void Start() {
    NotificationCenter.AddListener(this, Notification.CARD_KILLED);
    NotificationCenter.AddListener(this, Notification.CARD_BURNED);
    NotificationCenter.AddListener(this, Notification.CARD_ADVANCED);
  }
  private void OnDestroy() {
    NotificationCenter.RemoveListener(this);
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    if(PhotonNetwork.isMasterClient) {
      // The master client takes the item out of its container before it is equipped.
      card.container.RemoveCard(card);
    }
    foreach(Card c in targets) {
      watchedCards.Add(c);
      c.Equip(card as ItemCard);
      c.OnAttack += OnAttack;
    }

    (card as ItemCard).traits.Add(ItemTrait.EQUIPMENT);
    
    base.Resolve(targets, optionalParameter);
  }


  private bool OnAttack(ProcCtx ctx) {
    // The damage goes to the proc's source card.
    DoDamage(ctx.source, damageOnAttack);
    return false;
  }

  private void DoDamage(Card c, int damage) {
    // Only the master client applies the damage, while the effect plays on every client.
    if(PhotonNetwork.isMasterClient) {
      c.TakeDamage(card, damage, true, false);
    }
    if(fx) {
      fx.Play(c, card);
    }
  }

  public void Notify(Notification n, object data) {
    Card c = (data as PhotonView).GetComponent<Card>();
    if(!c) return;
    // Events about cards this grenade does not watch are ignored.
    if(!watchedCards.Contains(c)) return;
    if(n == Notification.CARD_ADVANCED) {
      DoDamage(c, damageOnAdvancement);
    } 
    if(n == Notification.CARD_KILLED ||
      n == Notification.CARD_BURNED) {
      watchedCards.Remove(c);
      if(watchedCards.Count == 0) {
        (card as ItemCard).traits.Remove(ItemTrait.EQUIPMENT);
      }
    }
  }
}
