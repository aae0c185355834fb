/*
 * Blocks the base-damage proc for combat damage and lets other procs through.
 */
using UnityEngine;

public class BomberAbility : BaseDamageAbility 
{

    protected override bool ProcHandler(ProcCtx ctx)
    {
        if (ctx.isCombatDmg)
            return false;

        return base.ProcHandler(ctx);
    }
}
