/*
 * Subscribes to each target's damage event. The first time a target takes damage while this troop
 * is alive, it unsubscribes and the target takes extra damage.
 */
using System.Collections.Generic;
using UnityEngine;
public class HyperionAbility : Ability {
  public int damage = 4;
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(targets != null) {
      foreach(Card target in targets) {
        target.OnTakeDamage += OnTakeDamage;
      }
      this.targets = new List<Card>(targets);
    } else {
      this.targets = null;
    }
    ++usesThisRound;
    ++usesThisGame;
  }

  private bool OnTakeDamage(ProcCtx ctx) {
    if(!card || !card.IsAlive || card.type != CardType.TROOP) return false;
    ctx.target.OnTakeDamage -= OnTakeDamage;
    if(PhotonNetwork.isMasterClient) {
      // Only the master client applies the damage, while every client plays the effect.
      ctx.target.TakeDamage(card, damage, true, false);
    }
    PlayEffect();
    return true;
  }
}
