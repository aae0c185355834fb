/*
 * Buffs once for every troop killed this round in its own lane. OnTriggered lets through only
 * troop deaths in the hive's lane, and ProcHandler repeats the base proc by the lane's kill count.
 */
using UnityEngine;

public class FleshTickSwarmAbility : BuffAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    base.Resolve(new Card[] { targets[0] }, optionalParameter);
  }

  protected override bool ProcHandler(ProcCtx ctx) {
    HiveContainer hc = card.container as HiveContainer;
    if(!hc) hc = card.previousContainer as HiveContainer;
    if(!hc) {
      Debug.LogError("Card not in a container");
      return false;
    }
    // For example, two troops killed this round run the base proc twice, and zero run it not at
    // all.
    int times = hc.lane.troopsKilledThisRound;
    for(int i = 0; i < times; i++) {
      base.ProcHandler(ctx);
    }
    // Returns false no matter how many base procs ran.
    return false;
  }

  protected override bool OnTriggered(object data, Notification n) {
    if(card.IsDead || !card.revealed) { return false; }
    Card c = (data as PhotonView).GetComponent<Card>();
    if(c.type == CardType.TROOP) {
      HiveContainer hc = card.container as HiveContainer;
      if(!hc) hc = card.previousContainer as HiveContainer;
      if(!hc) {
        Debug.LogError("Card not in a container");
        return false;
      }
      CardContainer cc = c.container;
      // A killed card may already have left its lane slot, so its previous container is tried
      // next.
      if(!cc || cc.type != ContainerType.LANE) cc = c.previousContainer;
      if(!cc || cc.type != ContainerType.LANE) {
        Debug.LogError("Killed card not in a container");
        return false;
      }
      if(hc.lane != (cc as LaneSlot).lane) return false;
      return base.OnTriggered(data, n);
    }
    return false;
  }
}
