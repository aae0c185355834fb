/*
 * On the master client, heals each target by healingAmount from this card and logs each heal
 * before the base resolve.
 */
using UnityEngine;

public class Healing : Ability {
    public int healingAmount = 1;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            foreach (Card target in targets)
            {
                Debug.Log("Healing " + target + " for " + healingAmount);
                target.Heal(healingAmount, this.card);
            }
        }

        base.Resolve(targets, optionalParameter);
    }
}
