using System.Collections.Generic;

public class HavocAbility : TriggeredAbility {
  public BuffAbility buff;

  public override void Resolve(Card[] targets, int optionalParameter) {
    CardContainer cc = (card.container.type == ContainerType.LIMBO ? card.previousContainer : card.container);
    List<Card> allCards = new List<Card>(cc.cards);
    
    buff = Instantiate(buff);
    buff.autoDestroy = true;
    buff.card = card;
    buff.Resolve(allCards.ToArray(), optionalParameter);
    
    base.Resolve(allCards.ToArray(), optionalParameter);
  }
}
