/*
 * Triggers its heal when the owner plays a card with the configured trait straight from their own
 * hand.
 */
using UnityEngine;

public class OnTraitPlayedHeal : TriggeredHeal {
	public ItemTrait trait;
	public override void Notify (Notification n, System.Object data) {		
		//find the card
		NortecCard card;
		CardContainer previousContainer = null;
		if(n == Notification.CARD_PLAYED) {
			card = (data as PhotonView).GetComponent<NortecCard>();
			if(card) {
				previousContainer = card.previousContainer;
				// A played card that has left every container is traced through its alternate card
				// to find where it came from.
				if(!card.container && card.alternateCard) {
					previousContainer = card.alternateCard.previousContainer;
				}
			}
		}
		else {
			object[] array = (object[])data;
			card = (array[0] as PhotonView).GetComponent<NortecCard>();
			if(card) {
				// For other notifications, the card's current container is checked as its origin.
				previousContainer = card.container;
			}
		}
		if(!previousContainer) return;
		//make sure its a hand container,
		if(previousContainer.type != ContainerType.HAND) {
			return;
		}
		//make sure its a nortec card...
		if(previousContainer.owner == this.card.owner && card.traits.Contains(trait)) {
			OnTriggered(data, n);
		}
	}
}
