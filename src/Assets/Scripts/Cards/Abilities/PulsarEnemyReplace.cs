/*
 * Lets a player peek at an unrevealed hive card and optionally swap it for the top card of its
 * wave's hive deck.
 */
using UnityEngine;

public class PulsarEnemyReplace : Ability {
	Card revealed;
	public override void PrePlay (Card[] targets)
	{
		base.PrePlay (targets);
		// Kept so that a declined swap can hide the card again.
		revealed = targets[0];
		targets[0].ClientReveal(true);
		GameController.FullZoom(targets[0].view);
	}
	
	public override void Resolve(Card[] targets, int optionalParameter){
		// A positive parameter means accept: the new card takes the old one's index, then the old
		// one is trashed.
		if(PhotonNetwork.isMasterClient && optionalParameter > 0) {
			//get the top card in the hive deck
			Card target = targets[0];
			Card newTarget = Game.hiveDecks[target.wave - 1].GetTopCard();
			
			target.container.InsertCardAt(newTarget, target.container.cards.IndexOf(target));
			target.Trash(null);
		}
		if(optionalParameter == 0 && revealed) {
			//remove the reveal!
			revealed.ClientReveal(false);
		}
		GameController.FullZoom(null);
		base.Resolve(targets, optionalParameter);
	}

	public override bool CanTarget (Card card)
	{
		if(base.CanTarget(card)) {
			//must not be already revealed
			return !card.revealed;
		}
		return false;
	}
}
