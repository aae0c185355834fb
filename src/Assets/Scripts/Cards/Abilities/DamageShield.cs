/*
 * Sends DmgOnTrigger's damage back at the proc's source, only on the master client and only when
 * the proc carried positive damage.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageShield : DmgOnTrigger
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient && procCtx.damage > 0) {
            List<Card> newTargets = new List<Card>();
            newTargets.Add(procCtx.source);
            base.Resolve(newTargets.ToArray(), optionalParameter);
        }
    }
}
