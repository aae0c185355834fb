/*
 * Shields each target from the next damage it would take, zeroing that hit on the master client,
 * and clears all remaining shields when the round ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class FullDamagePrevention : Ability, IEventListener 
{
    public bool suicide = false;

    /// <summary>
    /// Tracks shielded cards so the round-end notification can unhook the ones that were never hit.
    /// </summary>
    private List<Card> protectedCards = new List<Card>();

    protected void Start()
    {
        NotificationCenter.AddListener(this, Notification.ROUND_ENDED);
    }

    protected void OnDestroy()
    {
        NotificationCenter.RemoveListener(this, Notification.ROUND_ENDED);
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        foreach(Card c in targets) {
            c.OnBeforeTakeDamage += this.OnBeforeTakeDamage;
            protectedCards.Add(c);
        }

        base.Resolve(targets, optionalParameter);
    }

    bool OnBeforeTakeDamage(ProcCtx ctx)
    {
        // Each shield is used up by one hit and removed from the list.
        ctx.target.OnBeforeTakeDamage -= this.OnBeforeTakeDamage;
        protectedCards.Remove(ctx.target);

        if (PhotonNetwork.isMasterClient) {
            ctx.damage = 0;
            ctx.excessDamage = 0;

            // With suicide set, this card sets its own damage to its hp after blocking.
            if(suicide)
                card.damage = card.hp;
        }

        if (fx) {
            fx.Play(ctx.target, ctx.source);
        }

        return false;
    }

    public override bool CanTarget(Card card)
    {
        // A card cannot shield itself.
        if (card == this.card)
            return false;

        return base.CanTarget(card);
    }

    public void Notify(Notification n, object data)
    {
        foreach(Card c in protectedCards)
            c.OnBeforeTakeDamage -= this.OnBeforeTakeDamage;
        protectedCards.Clear();
    }
}
