/*
 * On the master client, deals damage from this card to each target and, when cancelsReveal is set,
 * cancels each target's reveal; the base resolve then runs on every client.
 */
using UnityEngine;

public class DirectDamage : Ability {
    public int damage = 3;
    public bool cancelsReveal = false;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            foreach (Card target in targets)
            {
                target.TakeDamage(card, damage, true, false);
                if (cancelsReveal)
                    target.revealCanceled = true;
            }
        }

        base.Resolve(targets, optionalParameter);
    }
}
