/*
 * Triggered item ability that damages a hive card in its own lane for half the equipped troop's
 * hp, rounded up. The proc handler captures the lane and the damage before the base checks, and
 * Resolve applies that damage to the first target.
 */
using UnityEngine;

public class VindicatorAbility : TriggeredAbility {
  private DivisionLane lane;
  private int dmg;
  
  protected override bool ProcHandler(ProcCtx ctx) {
    LaneSlot myLane = card.container as LaneSlot;
    // Outside a lane slot the ability does not fire.
    if (!myLane) { return false; }
    lane = myLane.lane;
    ItemCard item = this.card as ItemCard;
    // Equipee hp 7 gives ceil(3.5) = 4 damage.
    dmg = Mathf.CeilToInt(item.equipee.hp / 2f);
    return base.ProcHandler(ctx);
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    if (PhotonNetwork.isMasterClient) {
      targets[0].TakeDamage(this.card, dmg, true, false);
    }

    base.Resolve(targets, optionalParameter);
  }

  public override bool CanTarget(Card card) {
    if (card.type != CardType.HIVE || card.container.type != ContainerType.LANE) {
      return false;
    }
    // Without a captured lane, the owner's lane is used.
    if (!lane) {
      lane = this.card.Owner.lane;
    }
    DivisionLane cardLane = (card.container as HiveContainer).lane;
    return lane == cardLane;
  }
}
