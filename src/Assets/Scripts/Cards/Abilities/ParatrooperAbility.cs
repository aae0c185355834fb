using UnityEngine;

/// <summary>
/// This ability is triggered when drawn during the defense phase.
/// The owner can play an item directly from hand without paying
/// Only ONE weapon per combat...
/// </summary>
public class ParatrooperAbility : TriggeredAbility {
	/// <summary>
	/// Triggers only in combat, only when this card itself is drawn, and only if the hand holds an
	/// equipment item.
	/// </summary>
	protected override bool OnTriggered (object data, Notification n) {
		//do not care during scout phase
		if(Game.currentPhase != GamePhase.COMBAT) {
			return false;
		}
		PhotonView view = data as PhotonView;
		Card drawn = view.GetComponent<Card>();
		
		if(drawn != card) {
			return false;
		}
		
		//check if there are cards to play from hand
		foreach(Card item in card.owner.hand) {
			if(item.type == CardType.ITEM) {
				ItemCard items = item as ItemCard;
				if(items.IsEquipment) {
					return base.OnTriggered(data, n);
				}
			}
		}
		
		return false;
	}
	
	public override void Resolve (Card[] targets, int optionalParameter) {
		if(targets != null) {
			if(PhotonNetwork.isMasterClient) {
			foreach(Card target in targets)
				{
					// Each target is played into this card's container.
					target.Play(card.container); //play the card from where it is
				}
			}
		}
		base.Resolve (targets, optionalParameter);
	}
	
	public override bool CanTarget (Card card) {
		if(card.type != CardType.ITEM || !card.container || 
			card.container.type != ContainerType.HAND) {
			return false;
		}
		ItemCard item = card as ItemCard;
		if(!item.IsWeapon && !item.IsArmor) return false;
		//only one of each kind allowed
		if(targets == null) return true;
		// Cards that are already selected always pass, so rechecking them does not reject them.
		if(targets.Contains(card)){
			return true;
		}
		if(targets.Count > 0){ //this should work on the second target...
			// Allows at most one weapon and one armor. A second card of the same kind is rejected.
			foreach(Card c in targets){
				ItemCard oc = c as ItemCard;
				if(item.IsWeapon && oc.IsWeapon){
					return false;
				}
				if(item.IsArmor && oc.IsArmor){
					return false;
				}
			}
		}
		return true;
	}
}
