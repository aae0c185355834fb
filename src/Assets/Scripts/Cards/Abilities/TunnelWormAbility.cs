/*
 * On resolve, stores the card's hive container and hooks the card's events. Revealing the card
 * adds the second hive deck's top card there, and a kill burns the proc's target.
 */
using UnityEngine;
public class TunnelWormAbility : TriggeredAbility {
  HiveContainer container;

  public override void Resolve(Card[] targets, int optionalParameter) {
    container = card.container as HiveContainer;
    card.OnReveal += RevealHandler;
    card.OnKill += KillHandler;
    base.Resolve(targets, optionalParameter);
  }

  protected bool RevealHandler(ProcCtx ctx) {
    CardIDContainer deck = Game.hiveDecks[1];
    Card c = deck.GetTopCard();
    container.AddCard(c);
    return true;
  }

  protected bool KillHandler(ProcCtx ctx) {
    ctx.target.Burn();
    return true;
  }
}
