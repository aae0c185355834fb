using UnityEngine;

public class MindBlastAbility : DirectDamage {
	public override int UpdateNumericResolution (int value) {
		//get the equipped troop's current hp
		Card troop = (card as ItemCard).equipee;
		
		// Clamped to 0 through the troop's current hp. A request of 7 against 4 hp left gives 4.
		damage = Mathf.Clamp(value, 0, troop.currentHP);
		return this.damage;
	}
	public override void Resolve (Card[] targets, int optionalParameter) {
		//Set damage to the equipped card
		damage = optionalParameter;
		Card troop = (card as ItemCard).equipee;
		
		if(PhotonNetwork.isMasterClient) {
			// The equipped troop takes the same damage, applied only on the master client.
			troop.TakeDamage(card, damage, true, false);
		}
		base.Resolve (targets, optionalParameter);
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
		//same lane as the itemcard
		DivisionLane lane = (this.card.container as LaneSlot).lane;
		HiveContainer targetContainer = card.container as HiveContainer;
		if(!targetContainer) {
			return false;
		}
		if(targetContainer.lane != lane) {
			return false;
		}
		return base.CanTarget (card);
	}
}
