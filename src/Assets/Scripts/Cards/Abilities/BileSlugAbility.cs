/*
 * Lets the inherited burn-and-damage proc run only when positive damage hits a troop.
 */
using UnityEngine;

public class BileSlugAbility : BurnAndDamageBase 
{
    protected override bool ProcHandler(ProcCtx ctx)
    {
        if (ctx.damage > 0 && ctx.target.type == CardType.TROOP)
            return base.ProcHandler(ctx);
        return false;
    }
}
