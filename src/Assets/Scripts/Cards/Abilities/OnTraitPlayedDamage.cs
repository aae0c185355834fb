/*
 * Damages its targets whenever its owner plays an instant card carrying the configured trait, and
 * only offers itself during combat.
 */
using UnityEngine;

public class OnTraitPlayedDamage : TriggeredAbility {
	public ItemTrait trait;
	public int damage = 2;
	public override void Resolve (Card[] targets, int optionalParameter) {
		if(PhotonNetwork.isMasterClient) {
			foreach(Card target in targets) {
				target.TakeDamage(card, damage, true, false);
			}
		}
		base.Resolve (targets, optionalParameter);
	}
	
	public override void Notify (Notification n, System.Object data) {
		NortecCard card;
		// CARD_PLAYED sends a bare view; other notifications send an array with the card's view
		// first.
		if(n == Notification.CARD_PLAYED) {
			card = (data as PhotonView).GetComponent<NortecCard>();
		}
		else {
			object[] array = (object[])data;
			card = (array[0] as PhotonView).GetComponent<NortecCard>();
		}
		
		// Only instants owned by this card's owner that carry the trait set off the trigger.
		if(card && card.owner == this.card.owner && 
			card.instant &&
			card.traits.Contains(trait)) {
			OnTriggered(data, n);
		}
	}
	public override bool CanBePlayed {
		get { //can only be played during combat. 
			if(Game.currentPhase != GamePhase.COMBAT) {
				return false;
			}
			return base.CanBePlayed ;
		}
		
	}
}
