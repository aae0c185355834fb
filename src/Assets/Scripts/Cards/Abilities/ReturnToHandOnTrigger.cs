/*
 * When triggered by a card, gathers cards to return: the trigger card itself if returnTriggerCard
 * is set, plus a troop's equipment, each kept only if allowedTraits is empty or shares a trait
 * with it. Zoom opens on the first target in PrePlay and closes in Resolve, which adds the targets
 * to this card's owner's hand only when accepted.
 */
using UnityEngine;
using System.Collections.Generic;


public class ReturnToHandOnTrigger : TriggeredAbility {
	public bool returnTriggerCard = false;
	public List<ItemTrait> allowedTraits = new List<ItemTrait>();
	
	public override void PrePlay (Card[] targets) {
		GameController.FullZoom(targets[0].view);
		base.PrePlay(targets);
	}
	
	public override void Resolve (Card[] targets, int optionalParameter) {
		GameController.FullZoom(null, true);
		// A zero parameter means declined: the zoom closes, but nothing moves and base Resolve is
		// not called.
		if(PhotonNetwork.isMasterClient && optionalParameter > 0) {
			foreach(Card ret in targets) {
				card.owner.hand.AddCard(ret);
			}
			base.Resolve (targets, optionalParameter);
		}
	}
	
	protected override bool OnTriggered (object data, Notification n) {
		Card card = (data as PhotonView).GetComponent<Card>();
		List<Card> targeted = new List<Card>();
		if(returnTriggerCard) {
			if(allowedTraits.Count > 0) {
				// With traits listed, a trigger card that isn't an item is never returned.
				if(card.type == CardType.ITEM) {
					ItemCard items;
					items = card as ItemCard;
					foreach(ItemTrait itemTrait in items.traits){
						if(allowedTraits.Contains(itemTrait)){
							targeted.Add(items);
							break;
						}
					}
				}
			}else{
				targeted.Add(card);
			}
		}
			
		if(card.type == CardType.TROOP) {
			Troop troop = card as Troop;
			foreach(ItemCard item in troop.equipment) {
				if(allowedTraits.Count > 0){
					foreach(ItemTrait itemTrait in item.traits){
						if(allowedTraits.Contains(itemTrait)){
							targeted.Add(item);
							break;
						}
					}
				}else{
					targeted.Add(item);
				}
				
			}
		}
		
		if(targeted.Count > 0) {
			targets = targeted;
			return base.OnTriggered(data, n);
		}
		
		return false;
	}
}
