/*
 * Brings a buffed card back on death: the death hook calls Resolve with the dying card, which on
 * the master client resurrects it, sets its damage to hp minus one and moves it into slot 3 of its
 * lane, then removes the buff.
 */
using UnityEngine;

/// <summary>
/// A buff that ressurects a card (hack)
/// </summary>
public class ReviveBuff : BuffAbility {
	
	
	public override void Resolve (Card[] targets, int optionalParameter) {
		// With nothing buffed yet, Resolve applies the buff as a normal play.
		if(buffedCards == null || buffedCards.Count == 0) {
			base.Resolve(targets, optionalParameter);
		}
		else {
			if(PhotonNetwork.isMasterClient) {
				foreach(Card card in targets) {
					card.Ressurect(false);
					card.damage = card.hp - 1; //Damg == armor for them
					//return it to its lane...
					LaneSlot laneSlot = card.container as LaneSlot;
					if(laneSlot) {
						laneSlot.lane.nortecSlots[3].AddCard(card);
					}
				}
			}
			if(fx) {
				fx.Play(targets[0], null);
			}
			foreach(Card card in targets) {
				RemoveBuff(card);
			}
		}
	}
	
	protected override bool ProcHandler(ProcCtx ctx) {
		Resolve(new Card[]{ctx.source}, 0);
		return false;
	}
	
	protected override void Buff(Card c) {
		base.Buff(c);
		c.OnDeath += ProcHandler;
	}
	
	protected override void RemoveBuff(Card c) {
		base.RemoveBuff(c);
		c.OnDeath -= ProcHandler;
	}
}
