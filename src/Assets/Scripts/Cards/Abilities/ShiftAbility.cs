/*
 * Resolves on its own card, then moves it to the last other nortec slot in its lane, or re-adds it
 * to its current container when outside a lane.
 */
using System.Collections.Generic;
using UnityEngine;
public class ShiftAbility : TriggeredAbility {	
	public override void Resolve (Card[] targets, int optionalParameter) {
		List<Card> self = new List<Card>();
		self.Add(card);
		base.Resolve(self.ToArray(), optionalParameter);
		LaneSlot slot = card.container as LaneSlot; //shouldnt fail
		if(slot) {
			LaneSlot otherSlot = null;
			foreach(LaneSlot otherSlot0 in slot.lane.nortecSlots) {
				if(otherSlot0 != slot) {
					otherSlot = otherSlot0;
				}
			}
			otherSlot.AddCard(card);
		}
		else{
			card.container.AddCard(card);
		}
	}
}
