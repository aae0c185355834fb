/*
 * On the master client, applies damagePrevented points of prevention from this card to every
 * target, then runs the base resolve.
 */
using UnityEngine;

public class DamagePrevention : Ability {
    public int damagePrevented = 2;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            foreach(Card target in targets) {
                target.DamagePrevention(damagePrevented, card);
            }
        }

        base.Resolve(targets, optionalParameter);
    }
}
