/*
 * Gives its own card power equal to the current wave when a hive in the same lane is killed, and
 * clears the buff when its own card dies.
 */
using UnityEngine;
public class HunterKillerBuff : BuffAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    // Resolves only when the bonus is positive and the card is alive, and always on the card
    // itself.
    if(powerBonus > 0 && !card.IsDead) {
      base.Resolve(new Card[] { card }, optionalParameter);
    }
  }

  protected override bool OnTriggered(object data, Notification n) {
    if(n == Notification.CARD_KILLED) {
      Card killedCard = (data as PhotonView).GetComponent<Card>();
      if(!killedCard) return false;
      if(killedCard == card) {
        ClearBuff();
        return false;
      }

      if(killedCard.type != CardType.HIVE) return false;
      HiveContainer hc = killedCard.container as HiveContainer;
      if(!hc) hc = killedCard.previousContainer as HiveContainer;
      if(!hc) {
        Debug.LogError("Card not in a container");
        return false;
      }
      LaneSlot ls = card.container as LaneSlot;
      if(!ls) return false;
      if(ls.lane != hc.lane) return false;
      // For example, on wave 3 the buff is +3 power.
      powerBonus = Game.wave;
      return base.OnTriggered(data, n);
    }
    return false;
  }

}
