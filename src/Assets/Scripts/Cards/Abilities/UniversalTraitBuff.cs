/*
 * Buffs every NortecCard in the scene that has traitToBuff when resolved, then keeps listening for
 * dashboard decks being initialized. When a deck's top card has the trait, the whole deck is
 * buffed. Targets are gathered only on the master client, so other clients pass an empty list to
 * the base.
 */
using System.Collections.Generic;
using UnityEngine;

public class UniversalTraitBuff : BuffAbility {
  public ItemTrait traitToBuff;

  public override void Resolve(Card[] targets, int optionalParameter) {
    List<Card> targetsList = new List<Card>();
    if (PhotonNetwork.isMasterClient) {
      NortecCard[] cards = FindObjectsOfType<NortecCard>();
      foreach (NortecCard n in cards) {
        if (n.traits.Contains(traitToBuff)) {
          targetsList.Add(n);
        }
      }
    }

    // Registered on each resolve; decks set up later receive the buff through Notify.
    NotificationCenter.AddListener(this, Notification.DASHBOARD_DECK_INITIALIZED);
    base.Resolve(targetsList.ToArray(), optionalParameter);
  }

  public override void Notify(Notification n, object data) {
    if (n == Notification.DASHBOARD_DECK_INITIALIZED) {
      if (PhotonNetwork.isMasterClient) {
        DashboardDeck deck = (DashboardDeck) data;
        NortecCard topCard = deck.TopCard as NortecCard;
        if (topCard && topCard.traits.Contains(traitToBuff)) {
          List<Card> cards = new List<Card>();
          // Every card in the deck is buffed, decided only by the top card's trait.
          foreach(Card c in deck.cards) {
            cards.Add(c);
          }
          base.Resolve(cards.ToArray(), 0);
        }
      }
    } else {
      // Other notifications go to the base handler.
      base.Notify (n, data);
    }
  }
}
