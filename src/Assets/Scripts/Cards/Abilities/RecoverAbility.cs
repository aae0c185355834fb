/*
 * Brings chosen cards back from the trash into a hand, either their owner's or, with
 * changeOwnership, this card's owner's, and then closes the browsing view.
 */
using UnityEngine;

public class RecoverAbility : Ability {
	public bool changeOwnership = false;
	public bool canTargetOnlyOwned = false;
	public ItemTrait allowedTrait = ItemTrait.NONE;
	public override void Resolve (Card[] targets, int optionalParameter) {
		
		if(PhotonNetwork.isMasterClient) {
			foreach(Card c in targets) {
				if(changeOwnership) {
					card.owner.hand.AddCard(c);
				}
				else {
					c.owner.hand.AddCard(c);
				}
			}
		}
		
		base.Resolve (targets, optionalParameter);
		// Browsing ends on every client, not just the master.
		GameController.instance.EndBrowsing();
	}
	
	public override bool CanTarget (Card card)
	{
		//is there any card in the trash...
		if(base.CanTarget (card)) {
			if(!card.IsInTrash) {
				return false;
			}
			if(canTargetOnlyOwned && card.owner != this.card.owner) {
				return false;
			}
			// With a trait filter set, cards that aren't NortecCards are rejected outright.
			if(allowedTrait != ItemTrait.NONE) {
				NortecCard nCard = card as NortecCard;
				if(!nCard) {
					return false;
				}
				return nCard.traits.Contains(allowedTrait);
			}
			return true;
		}
		return false;
	}
}
