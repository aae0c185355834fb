/*
 * Returns its targets, or only its own card when self is set, to a hand, optionally healing them
 * first; playable only while in a lane slot.
 */
using UnityEngine;

public class ReturnToHand : Ability {
	public bool self = true, heal = true;
	public override void Resolve (Card[] targets, int optionalParameter) {
		if(self){
			targets = new Card[]{card};
		}
		if(PhotonNetwork.isMasterClient) {
			foreach(Card target in targets) {
				// Ownerless cards go to the hand of their container's owner.
				CardContainer def = target.owner ? target.owner.hand : target.container.owner.hand;
				if(heal){
					target.Heal(-1);
				}
				def.AddCard(target);
			}
		}
		
		base.Resolve (targets, optionalParameter);
	}
	
	public override bool CanBePlayed { get {
			if(!base.CanBePlayed) return false;
			//only equipped
			return card.container is LaneSlot;
		}
	}
}
