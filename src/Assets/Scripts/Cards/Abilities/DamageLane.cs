/*
 * Collects every card in the first target's container, reveals them on the master client, then
 * lets DirectDamage damage them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageLane : DirectDamage
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        this.targets = new List<Card>();
        // Errors are logged, and resolve still continues with whatever targets were collected.
        try
        {
            Card card = targets[0];
            CardContainer container = card.container;
            foreach (Card c in container)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    c.StartCoroutine(c.Reveal(true, true));
                }
                this.targets.Add(c);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        base.Resolve(this.targets.ToArray(), optionalParameter);
    }
}
