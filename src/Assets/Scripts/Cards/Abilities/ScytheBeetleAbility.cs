/*
 * Burns the last troop in its lane division's trash and sets its damage to that troop's cost
 * before damaging the lane's troops.
 */
using UnityEngine;

public class ScytheBeetleAbility : TriggeredDamageAbility {

  public override void Resolve(Card[] targets, int optionalParameter) {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) {
      Debug.LogError("Cant find container");
      return;
    }

    Card chosenTarget = null;
    foreach(Card targetInDeck in hc.lane.Division.deck.trash) {
      if(targetInDeck.type == CardType.TROOP) {
        chosenTarget = targetInDeck;
      }
    }

    if(!chosenTarget) {
      return;
    }

    // The new damage value stays in place for later resolves.
    damage = chosenTarget.cost;
    GameController.instance.EndCombatView();

    chosenTarget.view.Highlight(1f);
    chosenTarget.Burn();

    base.Resolve(targets, optionalParameter);
  }
}
