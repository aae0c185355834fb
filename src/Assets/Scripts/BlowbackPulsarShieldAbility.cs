/*
 * A buff spread over every card in the nortec slots of the first target's lane. Each buffed card
 * gets a damage handler: when it takes more than zero damage, the master hits the damage source
 * for returnDamage, and every client plays damageEffect.
 */
using UnityEngine;

public class BlowbackPulsarShieldAbility : BuffAbility {
    public int returnDamage = 1;
    public AbilityEffect damageEffect;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        // Any failure, such as no targets or a first target not in a LaneSlot, is logged, and the
        // whole resolution is skipped, including the base use counting.
        try
        {
            var hiveSlot = targets[0].container as LaneSlot;
            var lane = hiveSlot.lane;
            this.targets = new System.Collections.Generic.List<Card>();
            foreach (var slot in lane.nortecSlots)
            {
                foreach (var card in slot)
                {
                    this.targets.Add(card);
                }
            }
            base.Resolve(this.targets.ToArray(), optionalParameter);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        
    }

    protected override void Buff(Card c)
    {
        base.Buff(c);
        c.OnTakeDamage += OnTakeDamage;
    }

    protected override void RemoveBuff(Card c)
    {
        base.RemoveBuff(c);
        // Unsubscribes the same handler that Buff added.
        c.OnTakeDamage -= OnTakeDamage;
    }

    bool OnTakeDamage(ProcCtx ctx)
    {
        if (ctx.damage > 0)
        {
            if (PhotonNetwork.isMasterClient)
            {
                ctx.source.TakeDamage(card, returnDamage);
            }
            if (damageEffect)
            {
                damageEffect.Play(ctx.source, ctx.target);
            }
        }
        return true;
    }
}
