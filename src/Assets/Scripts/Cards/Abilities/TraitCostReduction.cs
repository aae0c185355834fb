/*
 * Cost reduction limited to cards costing more than 1 that also have traitToReduce, unless that
 * trait is NONE. The cost check is repeated when buffing, so a card already at cost 1 is left
 * alone.
 */
using UnityEngine;

public class TraitCostReduction : CostReductionAbility {
  public ItemTrait traitToReduce;

  protected override void Buff(Card c) {
    if (c.cost > 1) {
      base.Buff(c);
    }
  }

  protected override void RemoveBuff(Card c) {
    base.RemoveBuff (c);
  }

  public override bool CanTarget(Card card) {
    if (!base.CanTarget(card)) {
      return false;
    }
    NortecCard c = card as NortecCard;
    if (c.cost <= 1) {
      return false;
    }
    if (traitToReduce != ItemTrait.NONE && !c.traits.Contains(traitToReduce)) {
      return false;
    }
    return true;
  }
}
