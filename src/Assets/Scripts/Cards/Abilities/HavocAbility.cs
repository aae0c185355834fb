/*
 * Applies a fresh copy of its buff prefab to every card in its container, or in the previous
 * container when the card is in limbo. It then resolves with the same cards.
 */
using System.Collections.Generic;

public class HavocAbility : TriggeredAbility {
  public BuffAbility buff;

  public override void Resolve(Card[] targets, int optionalParameter) {
    CardContainer cc = (card.container.type == ContainerType.LIMBO ? card.previousContainer : card.container);
    List<Card> allCards = new List<Card>(cc.cards);
    
    BuffAbility instance = Instantiate(buff);
    instance.autoDestroy = true;
    instance.card = card;
    instance.Resolve(allCards.ToArray(), optionalParameter);
    
    base.Resolve(allCards.ToArray(), optionalParameter);
  }
}
