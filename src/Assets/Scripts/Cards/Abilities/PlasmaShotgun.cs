/*
 * During the reveal step, cancels the reveal of chosen hive cards in the same lane as this
 * equipped item, then trashes the item on the master client.
 */
using UnityEngine;

public class PlasmaShotgun : Ability {
	public override void Resolve (Card[] targets, int optionalParameter) {
		if(PhotonNetwork.isMasterClient) {
			foreach(Card target in targets) {
				target.revealCanceled = true;
			}
			card.Trash(null, false);
		}
		base.Resolve (targets, optionalParameter);
	}
	
	public override bool CanTarget (Card card) {
		// Cards without a reveal effect can never be chosen.
		if(!card.HasRevealFX) {
			return false;
		}
		if(!base.CanTarget(card)) {
			return false;
		}
		//same lane as the equipped item
		LaneSlot slot = this.card.container as LaneSlot;
		// An item outside a lane slot matches no lane, so nothing can be targeted.
		if(!slot) {
			return false;
		}
		DivisionLane lane = slot.lane;
		HiveContainer targetContainer = card.container as HiveContainer;
		if(!targetContainer) {
			return false;
		}
		return lane == targetContainer.lane;
	}
	
	public override bool CanBePlayed {
		get {
			if(Game.combatPhase != CombatPhase.REVEAL) {
				return false;
			}
			return base.CanBePlayed;
		}
	}
}
