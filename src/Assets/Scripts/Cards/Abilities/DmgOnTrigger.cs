/*
 * When triggered, deals damage to the first target on the master client; targets must be hive
 * cards sitting in a lane container.
 */
using UnityEngine;

public class DmgOnTrigger : TriggeredAbility 
{
    public int damage = 1;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if(PhotonNetwork.isMasterClient)
            targets[0].TakeDamage(card, damage, true, false);

        base.Resolve(targets, optionalParameter);
    }


    public override bool CanTarget(Card card)
    {
        if (card.type != CardType.HIVE || card.container.type != ContainerType.LANE)
            return false;

        return base.CanTarget(card);
    }
}
