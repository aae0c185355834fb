/*
 * Sets its own card's damage to its hp on the master client when a took-damage proc carries
 * positive damage.
 */
using UnityEngine;

public class DieOnDamage : TriggeredAbility 
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if(PhotonNetwork.isMasterClient)
            card.damage = card.hp;
        base.Resolve(targets, optionalParameter);
    }


    protected override bool ProcHandler(ProcCtx ctx)
    {
        if (ctx.type == ProcType.ON_TOOK_DAMAGE && ctx.damage > 0)
            return base.ProcHandler(ctx);

        return false;
    }
}
