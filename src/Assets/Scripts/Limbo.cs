using UnityEngine;

public class Limbo : CardContainerView {

	public static Limbo instance;
	
	protected override void Awake() {
		instance = this;
	}
	
	public static void Burn(Card c) {
		instance.Container.AddCard(c);
	}
	
	public override void ArrangeCards() {
		//dont arrange cards here
	}
	
	public override void CardViewArrived(CardView c) {
		// Only the master client resets cards.
		if (PhotonNetwork.isMasterClient) {
			//clear damage and disabilities from this card
			c.Card.Heal(-1);
			foreach (Ability a in c.Card.triggeredAbilities) {
				if (a) {
					a.usesThisGame = 0;
					a.usesThisRound = 0;
				}
			}
			
			if (c.Card.type == CardType.HIVE) {
			//return the card to its deck
				CardIDContainer deck = Game.hiveDecks[c.Card.wave-1];
				deck.Trash(c.Card.id);
				c.Card.RemoveFromGame();
			}else {
				// Non-hive cards stay in this container; only their view is hidden.
				c.gameObject.SetActive(false);
			}
		}
	}
}
