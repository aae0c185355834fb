/*
 * Buff item that applies its buff to the troop it is equipped on, ignoring the chosen targets, and
 * trashes itself once the buff is removed. It is playable only after combat start and while that
 * troop is in combat.
 */
using System.Collections.Generic;
using UnityEngine;

public class SparkJumperBuff : BuffAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    List<Card> targetsList = new List<Card>();
    ItemCard item = card as ItemCard;
    targetsList.Add(item.equipee);
    base.Resolve(targetsList.ToArray(), optionalParameter);
  }

  protected override void RemoveBuff(Card c) {
    base.RemoveBuff(c);
    // Removing the buff also discards the item, so each copy buffs once.
    card.Trash(null, false);
  }

  public override bool CanBePlayed {
    get {
      if (base.CanBePlayed) {
        if (Game.combatPhase == CombatPhase.COMBAT_START) { return false; }
        ItemCard item = card as ItemCard;
        if (item.equipee) {
          return Game.CardsInCombat.Contains(item.equipee);
        }
      }
      return false;
    }
  }
}
