/*
 * Deals base damage and then trashes its own card, but only if that card is alive, revealed, in
 * combat and has fought this round.
 */
using System;

public class DeathspurAbility : BaseDamageAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(card.IsAlive && card.revealed && Game.CardsInCombat.Contains(card) && card.combatsThisRound > 0) {
      base.Resolve(targets, optionalParameter);
      card.Trash(null, false);
    }
  }
}
