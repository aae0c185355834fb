/*
 * Before reviving, fires the card's first triggered ability, cast as a heal-on-advance buff, on
 * every currently buffed card.
 */
using UnityEngine;


public class LazarusBuff : ReviveBuff {
	public override void Resolve(Card[] targets, int optionalParameter) {
		if(buffedCards != null && buffedCards.Count > 0) {
			HealOnAdvanceBuff advanceBuff = card.triggeredAbilities[0]
				as HealOnAdvanceBuff;
			advanceBuff.Resolve(buffedCards.ToArray(), optionalParameter);
		}
		base.Resolve(targets, optionalParameter);
	}
}
