/*
 * Buffs only the first target it is given.
 */
using UnityEngine;

public class LeechAbility : BuffAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    base.Resolve(new Card[] { targets[0] }, optionalParameter);
  }
}
