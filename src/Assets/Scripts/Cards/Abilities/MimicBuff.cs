/*
 * Takes the first troop found within four steps along its hive lane, moves it into the fourth
 * nortec slot and gains that troop's power.
 */
using UnityEngine;
public class MimicBuff : BuffAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    if(Exhausted) return;
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) {
      Debug.LogError("Cant find container");
      return;
    }

    Troop target = null;
    Card c = null;
    // Stops early when the lane runs out of cards.
    for(int i = 0; i < 4; i++) {
      c = hc.lane.NextTroop(c, false);
      if(!c) break;
      if(c.type == CardType.TROOP) {
        target = c as Troop;
        break;
      }
    }

    if(!target) {
      return;
    }

    powerBonus = target.power;

    hc.lane.nortecSlots[3].AddCard(target);

    base.Resolve(new Card[] { card }, optionalParameter);
  }
}
