/*
 * Protects each target by intercepting its next incoming damage and taking up to damageAbsorbed of
 * it onto this card, or all of it when damageAbsorbed is -1. Each target's hook is removed after
 * one hit; all hooks are removed at fight end, at phase end, or on destroy.
 */
using UnityEngine;

public class DefenderAbility : Ability, IEventListener 
{
    public int damageAbsorbed = 3;

    private Card[] defendedTargets;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        defendedTargets = targets;
        foreach(Card c in targets)
            c.OnBeforeTakeDamage += this.OnBeforeTakeDamage;

        // Listening starts at resolve so the protection ends with the current fight or phase.
        NotificationCenter.AddListener(this, Notification.COMBAT_FIGHT_ENDED);
        NotificationCenter.AddListener(this, Notification.PHASE_ENDED);

        base.Resolve(targets, optionalParameter);
    }

    protected void OnDestroy()
    {
        NotificationCenter.RemoveListener(this);
        if (defendedTargets != null)
            foreach(Card c in defendedTargets)
                c.OnBeforeTakeDamage -= this.OnBeforeTakeDamage;
    }

    bool OnBeforeTakeDamage(ProcCtx ctx)
    {
        ctx.target.OnBeforeTakeDamage -= this.OnBeforeTakeDamage;
        if (PhotonNetwork.isMasterClient)
        {
            if (damageAbsorbed != -1)
            {
                int absorbed = damageAbsorbed;
                // Absorption uses up excess damage first, then regular damage. Example: 3 absorbed
                // against 1 excess and 4 damage leaves 0 excess and 2 damage, and this card takes
                // 3.
                while (absorbed > 0 && ctx.excessDamage > 0)
                {
                    --ctx.excessDamage;
                    --absorbed;
                }

                int redirected = 0;
                while (absorbed > 0 && ctx.damage > 0)
                {
                    --ctx.damage;
                    --absorbed;
                    ++redirected;
                }


                // Only the amount actually absorbed is passed to this card, keeping the combat
                // flag of the original hit.
                card.TakeDamage(ctx.source, damageAbsorbed - absorbed, true, ctx.isCombatDmg);
            }
            else
            {
                int redirected = ctx.damage + ctx.excessDamage;
                ctx.damage = ctx.excessDamage = 0;
                card.TakeDamage(ctx.source, redirected, true, ctx.isCombatDmg);
            }
        }

        PlayEffect();
        return true;
    }

    public override bool CanTarget(Card card)
    {
        // A defender cannot defend itself.
        if (card == this.card)
            return false;

        return base.CanTarget(card);
    }

    #region IEventListener implementation

    public void Notify(Notification n, object data)
    {
        foreach(Card c in defendedTargets)
            c.OnBeforeTakeDamage -= this.OnBeforeTakeDamage;

        NotificationCenter.RemoveListener(this);
    }

    #endregion
}
