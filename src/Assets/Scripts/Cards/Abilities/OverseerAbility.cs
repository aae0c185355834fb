/*
 * Burns the second target and puts a revealed gatherer into its container. The gatherer is taken
 * from the last gatherer entry of the first hive deck, or newly created if there is none. It then
 * resolves on the burned card.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverseerAbility : TriggeredAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    Card chosenTarget = targets[1];
    chosenTarget.Burn();
    //Add one gatherer to the game
    Card gatherer = null;
    List<CardID> hiveDeckCardList = Game.hiveDecks[0].cards;
    for(int i = hiveDeckCardList.Count - 1; i >= 0; i--) {
      if(hiveDeckCardList[i] == CardID.GATHERER) {
        gatherer = Game.hiveDecks[0].GetCard(i);
        break;
      }
    }
    if(!gatherer) gatherer = Card.InstantiateByID(CardID.GATHERER);
    gatherer.revealed = true;
    card.container.AddCard(gatherer);

    base.Resolve(new Card[] { chosenTarget }, optionalParameter);
  }
}
