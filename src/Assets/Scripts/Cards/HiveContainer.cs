using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hive lane container that counts, for each card, the advancements owed to it since the last
/// AdvanceCards call.
/// </summary>
public class HiveContainer : CardContainer
{
	public DivisionLane lane;
	private Dictionary<Card, int> cardAdvancements = new Dictionary<Card, int>();

	
	protected override void Awake()
	{
		base.Awake ();
		
		this.OnChange += (CardContainer container, Card card, ContainerOperation op) => {
			if(op == ContainerOperation.ADDED) {
				// Fix advancements
				int index = cards.IndexOf(card);

				// A card inserted ahead pushes the later cards back one place, so each of them
				// owes one advancement less.
				for(int i=index+1; i<cards.Count; i++) // Loop through all the cards AFTER this card and decrement their advancement by one
					if(cardAdvancements.ContainsKey(cards[i]))
						cardAdvancements[cards[i]]--;
							
				// Add dictionary entry for the new card;
				cardAdvancements.Add(card, 0);
				
				// Troops that enter a hive container become HIVE cards; Troop.Trash sets them back
				// to TROOP.
				if(card.type == CardType.TROOP) card.type = CardType.HIVE;
			}
		};
	}

	private void AdvanceOtherCards(Card card) {
		int index = cards.IndexOf(card);

		if(index < 0)
			return;
		
		// A removed card lets every card behind it move up one place. Each of those cards must
		// already have an entry.
		for(int i=index+1; i<cards.Count; i++)  // Loop through all the cards AFTER this card and increment their advancement by one
			cardAdvancements[cards[i]]++;
		
		// Remove this card from the dictionary
		cardAdvancements.Remove(card);
	}

	[PunRPC]
	protected override void RPC_RemoveCard(int photonViewID) {
		Card card = Card.FindByPhotonViewID(photonViewID);

		// Must run before the base removal, because AdvanceOtherCards needs the card's current
		// index in cards.
		AdvanceOtherCards(card);

		base.RPC_RemoveCard(photonViewID);
	}

	public void AdvanceCards()
	{
		for(int i=0; i<cards.Count; i++) {
			Card card = cards[i];
			// Every card in cards is expected to have an entry, which the ADDED handler creates.
			int advancements = cardAdvancements[card];
			
			// The count is cleared first, then CARD_ADVANCED is announced once per owed step; zero
			// announces nothing.
			cardAdvancements[card] = 0;
			for(int j=0; j<advancements; j++)
				NotificationCenter.NetAnnounce (Notification.CARD_ADVANCED, card);
			
		}
	}

	public void ResetAdvancement()
	{
		for(int i=0; i<cards.Count; i++) {
			Card card = cards[i];
			
			cardAdvancements[card] = 0;
		}
	}
}
