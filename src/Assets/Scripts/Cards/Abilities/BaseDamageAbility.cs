/*
 * On resolve, plays the base effect on the owning card and deals baseDamage to the base before the
 * inherited resolve runs.
 */
using UnityEngine;

public class BaseDamageAbility : TriggeredAbility 
{
    public int baseDamage = 2;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if(baseDamage > 0) {
            if (fx)
                fx.PlayOnBase(this.card);
            Game.DealBaseDamage(baseDamage);
        }

        base.Resolve(targets, optionalParameter);
    }
}
