/*
 * A non-combat hit from a hive source during the reveal step is turned back: the master client
 * cancels the damage and excess damage, deals damage to the source and announces the ability.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoneSurvivorAbility : TriggeredAbility {
	public int damage = 2;
	protected override bool ProcHandler(ProcCtx ctx) {
		if(!ctx.isCombatDmg && ctx.type == ProcType.ON_BEFORE_TAKE_DAMAGE
			&& Game.combatPhase == CombatPhase.REVEAL
			&& ctx.source.type == CardType.HIVE) {
				targets = new List<Card>();
				targets.Add(ctx.source);
				//DAMAGE any attacker!
				if(PhotonNetwork.isMasterClient) {
					ctx.damage = 0;
					ctx.excessDamage = 0;
						Resolve(targets.ToArray(), 0);
					NotificationCenter.NetAnnounce(Notification.ABILITY_PLAYED,
						card, Index, PhotonTargets.All);
				}
				// Every client reports the proc as handled, even though only the master client
				// changes the damage.
				return true;
		}
		
		return false;
	}
	
	public override void Resolve (Card[] targets, int optionalParameter) {
		
		if(PhotonNetwork.isMasterClient) {
			targets[0].TakeDamage(card, damage, true, false);
		}
		
		base.Resolve (targets, optionalParameter);
	}
}
