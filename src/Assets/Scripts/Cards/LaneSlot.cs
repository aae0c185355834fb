using UnityEngine;
using System.Collections.Generic;

public class LaneSlot : CardContainer 
{
	public DivisionLane lane;
	

	
	public override void AddCard (Card c)
	{
		// Try and convince the client it owns this troop if it's deployed to this lane.
		if (!c.instant || Game.currentPhase != GamePhase.COMBAT)
			c.Owner = lane.Division;

		// Troops and deployable items, other than the wings and the void mine, take the slot's
		// base position at index 0. Every other card stacks above them.
		if(c.type == CardType.TROOP || (c.type == CardType.ITEM && (c as ItemCard).isDeployable &&  c.id != CardID.HARPY_BIO_MECH_WINGS && c.id != CardID.VOID_MINE))
		{
			// A troop already at index 0 is first rippled along the lane toward a free slot.
			if(cards.Count > 0 && cards[0].type == CardType.TROOP)
				ShiftFor(c);
			
			InsertCardAt(c, 0);

			// If the card you're adding is a troop, maintain the equipment stack on top of it
			if(c.type == CardType.TROOP) {
				Troop troop = c as Troop;
				// The list is copied because re-adding each card unequips and re-equips it, which
				// changes troop.equipment during the loop.
				List<ItemCard> theEquippedCards = new List<ItemCard>(troop.equipment);

				// Add each card back one at a time (equipment will still be on it)
				foreach(ItemCard equippedCard in theEquippedCards) {
					AddCard(equippedCard);
				}
			}
		}
		else
		{
			// If it's not a Troop, find a Troop in our container to equip it to
			int cardToInsertIndex = cards.Count;
			
			// Other cards go just below the first void mine, so the mine stays on top of the
			// stack.
			if(c.id != CardID.VOID_MINE) { foreach(Card cardInList in cards) if(cardInList.id == CardID.VOID_MINE) { cardToInsertIndex = cards.IndexOf(cardInList); break; } }
			// The card is removed below before it is inserted, which shortens the list by one.
			if(cards.Contains(c))
				--cardToInsertIndex;
			
			// Remove before putting on
			if(c.container)
				c.container.RemoveCard(c);
			
			if(c.type == CardType.ITEM) {
				ItemCard card = c as ItemCard;
				if(card.IsEquipment) {
					// Equipment attaches to the first troop in this slot. With no troop, it is
					// inserted unequipped.
					Troop beneath = null;
					foreach(Card cardInList in cards) {
						if(cardInList.type == CardType.TROOP) {
							beneath = cardInList as Troop;
							break;
						}
					}
					
					if(beneath)
						beneath.Equip(card);
				}
			}
			
			InsertCardAt(c, cardToInsertIndex);
		}
	}

	public override void RemoveCard (Card c)
	{
		// If you're removing a Troop, remove all the equipped cards on it with it
		if(c.type == CardType.TROOP) {
			Troop troop = c as Troop;
			// base.RemoveCard skips this override, so the equipment leaves the slot but stays
			// equipped to the troop.
			foreach(ItemCard equippedCard in troop.equipment)
				base.RemoveCard(equippedCard);
		}
		
		if(c.type == CardType.ITEM) {
			ItemCard card = c as ItemCard;

			if(card.IsEquipment && card.equipee)
				card.equipee.Unequip(card);
		}

		base.RemoveCard (c);
	}

	public void ShiftTo(LaneSlot otherSlot)
	{
		while(cards.Count > 0) {
			Card card = cards[0];
			// Always taking index 0 keeps the cards in order. ShiftCard avoids AddCard's
			// re-sorting and re-equipping.
			base.RemoveCard(card);
			otherSlot.ShiftCard(card);
		}
	}

	protected void ShiftCard(Card c)
	{
		base.AddCard(c);
	}
	
	public void ShiftRight(int index = int.MaxValue)
	{
		// Capped at Count-2 because each step moves slot index into slot index+1.
		index = Mathf.Min(index, lane.nortecSlots.Count-2);
		
		int myIndex = lane.nortecSlots.IndexOf(this);
		
		if(myIndex > index) {
			Debug.LogError("LaneSlot ShiftRight error, check lanes");
			return;
		}
		
		// Works from the far end inward so each destination has already been emptied. For example,
		// with myIndex 1 and index 3 the moves are 3→4, 2→3, then 1→2, which leaves this slot
		// empty.
		for(; index >= myIndex; --index)
			lane.nortecSlots[index].ShiftTo(lane.nortecSlots[index+1]);
	}
	
	private void ShiftLeft(int index = 1)
	{
		// Slot 0 has no left neighbour, so shifting starts at 1 at the earliest.
		index = Mathf.Max(index, 1);
		
		int myIndex = lane.nortecSlots.IndexOf(this);

		if(myIndex < 0 || myIndex < index) {
			Debug.LogError("LaneSlot ShiftLeft error, check lanes");
			return;
		}

		// For example, with index 1 and myIndex 3 the moves are 1→0, 2→1, then 3→2.
		for(; index <= myIndex; ++index)
			lane.nortecSlots[index].ShiftTo(lane.nortecSlots[index-1]);
	}

	private void ShiftFor(Card c)
	{
		LaneSlot sourceSlot = c.container as LaneSlot;
		int myIndex = lane.nortecSlots.IndexOf(this);
		
		// Container is a slot in this lane, find the space it's supposed
		// to fit into and ripple from there.
		if(sourceSlot && sourceSlot.lane == lane) {
			if(sourceSlot == this)
				return;
			
			// Vacating the source slot first gives the ripple a free space to move into.
			sourceSlot.RemoveCard(c);
			
			if(myIndex < lane.nortecSlots.IndexOf(sourceSlot))
				ShiftRight(lane.nortecSlots.IndexOf(sourceSlot));
			else
				ShiftLeft(lane.nortecSlots.IndexOf(sourceSlot));
		}
		else {
			// Find first non-troop slot
			sourceSlot = null;
			// For a card from the hand or another lane, the first other slot without a troop at
			// its base is the space to ripple toward.
			foreach(LaneSlot slot in lane.nortecSlots) {
				if(slot != this)
				if(slot.cards.Count == 0 || slot.cards[0].type != CardType.TROOP) {
					sourceSlot = slot;
					break;
				}
			}
			
			if(!sourceSlot) {
				Debug.LogError("Something is really wrong here!");
				return;
			}
			
			if(lane.nortecSlots.IndexOf(sourceSlot) < myIndex)
				ShiftLeft(lane.nortecSlots.IndexOf(sourceSlot));
			else
				ShiftRight(lane.nortecSlots.IndexOf(sourceSlot));
		}
	}
	
	
	public override bool CanTakeCard (Card c)
	{
		if(Game.currentPhase != GamePhase.DEPLOY && Game.currentPhase != GamePhase.COMBAT)
			return false;
		
		if(c.type == CardType.TROOP || (c.id != CardID.VOID_MINE && c.id != CardID.HARPY_BIO_MECH_WINGS && c is ItemCard && (c as ItemCard).isDeployable))
		{
			if(cards.Count > 0 && cards[0].type == CardType.TROOP)
			{
				// Check if there's a space in the lane to shift toward
				for(int i=0; i<lane.nortecSlots.Count; i++) {
					if(lane.nortecSlots[i] == this)
						continue;
					// Any other slot with no troop on top leaves room to shift this troop into.
					if(!lane.nortecSlots[i][0] || lane.nortecSlots[i][0].type != CardType.TROOP)
						return true;
				}
				
				// Allow it to shift within itself
				LaneSlot oldLane = c.container as LaneSlot;
				// A troop moving from another slot in this lane frees its own slot.
				if(oldLane && oldLane != this && oldLane.lane == lane)
					return true;
				
				return false;
			}
			else return base.CanTakeCard(c);
		}
		else if(c.type == CardType.ITEM)
		{
			ItemCard card = c as ItemCard;
			if(card.isDeployable && !card.IsEquipment) {
				// A void mine may go in any slot, even one holding a troop.
				if(card.id == CardID.VOID_MINE)
					return true;
				
				foreach(Card cardInList in cards)
					if(cardInList.type == CardType.TROOP)
						return false;
				return base.CanTakeCard(c);
			}
			else if(card.IsEquipment) {
				// During combat the wings are accepted whether or not a troop here can equip them.
				if(Game.currentPhase == GamePhase.COMBAT && card.id == CardID.HARPY_BIO_MECH_WINGS)
					return true;

				foreach(Card cardInList in cards) {
					if(cardInList.type == CardType.TROOP) {
						Troop troop = cardInList as Troop;
						return troop.CanEquip(card);
					}
				}

				return false;
			}
		}
		
		return false;
	}
}
