using UnityEngine;

public class HandContainer : CardContainer 
{
	public override bool CanTakeCard (Card c)
	{
		if(Game.currentPhase != GamePhase.ACQUIRE)
			return false;
		
		return base.CanTakeCard (c);
	}
	
	public override void AddCard(Card c)
	{
		// A card already in the hand is re-inserted at its own index so its position is sorted
		// again.
		if(cards.Contains(c))
			InsertCardAt(c, cards.IndexOf(c));// For re-sorting in the hand
		else {
			// Insert before the first card that sorts after it, so the hand stays in ascending
			// CompareTo order.
			for(int i=0; i<cards.Count; i++)
			if(c.CompareTo(cards[i]) < 0) {
				InsertCardAt(c, i);
				return;
			}
			
			// If it's greater than everything add it to the end;
			base.AddCard(c);
		}
	}
}
