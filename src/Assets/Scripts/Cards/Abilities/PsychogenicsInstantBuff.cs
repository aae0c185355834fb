/*
 * Puts each chosen psychogenic item back into its owner's hand before applying the buff.
 */
using UnityEngine;

public class PsychogenicsInstantBuff : BuffAbility {
	public override void Resolve (Card[] targets, int optionalParameter) {
		// The loop variable hides this ability's own card field.
		foreach(Card card in targets) {
			card.owner.hand.AddCard(card);
		}
		
		base.Resolve (targets, optionalParameter);
	}
	
	public override bool CanTarget (Card card) {
		if(card.type != CardType.ITEM) {
			return false;
		}
		NortecCard nCard = card as NortecCard;
		if(!nCard.traits.Contains(ItemTrait.PSYCHOGENIC)) {
			return false;
		}
		return base.CanTarget(card);
	}
}
