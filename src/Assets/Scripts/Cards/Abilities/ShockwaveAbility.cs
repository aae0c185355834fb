/*
 * Hits the first card in the hive lane facing this item's lane slot, only during combat and for
 * the current division; if no card is present, it just logs an error.
 */
using UnityEngine;

public class ShockwaveAbility : ShiftDamageAbility {
	public override void Resolve (Card[] targets, int optionalParameter) {
		LaneSlot laneSlot = card.container as LaneSlot;
		CardContainer laneContainer = laneSlot.lane.hiveLane;
		
		Card target = null;
		// Empty places in the hive lane are skipped, so the first present card in order is taken.
		foreach(Card card in laneContainer) {
			if(card) {
				target = card;
				break;
			}
		}
		if(target) {
			base.Resolve(new Card[]{target}, optionalParameter);
		}
		else {
			Debug.LogError("No enemy to deal damage");
		}
	}
	
	public override bool CanBePlayed { 
		get { //can only be played during combat. 
			if(Game.currentPhase != GamePhase.COMBAT) {
				return false;
			}
			//by the current division! scout cards dont count for this.
			if(Game.instance.CurrentDivision != card.owner) {
				return false;
			}
			return base.CanBePlayed;
		}
		
	}
	
	public override bool CanTarget (Card card) {
		return base.CanTarget (card);
	}
}
