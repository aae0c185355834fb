/*
 * Hooked to its card's overrun event. On resolve it raises the hive lane division's draw debuff by
 * one, plays its base effect and resolves with no targets.
 */
using System.Collections.Generic;

public class DroneAbility : TriggeredAbility {

  protected override void Start() {
    base.Start();
    card.OnOverrun += ProcHandler;
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    hc.lane.Division.DrawDebuff += 1;

    if(fx) fx.PlayOnBase(card);

    List<Card> cards = new List<Card>();
    base.Resolve(cards.ToArray(), optionalParameter);
  }

}
