/*
 * On resolve, the master adds every target to the owner's deck and shuffles it. On the owner's own
 * client, each resolution is counted, and Player.Ready is set once the count equals usesPerGame.
 * Only cards costing 3 or less can be targeted.
 */
using UnityEngine;

using ExtensionMethods;

public class CommandAcquireAbility : TriggeredAbility
{


    /// <summary>
    /// Counts resolutions, not cards. Example: with usesPerGame 2, the second resolution sets
    /// Player.Ready, whatever the number of targets.
    /// </summary>
    public int cardsAcquired = 0;
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            foreach (var c in targets)
            {
                card.owner.deck.AddCard(c);
            }
            card.owner.deck.Shuffle();
        }
        base.Resolve(targets, optionalParameter);
          
        if(card.owner.controller.IsMe)
        {
            cardsAcquired++;
            if(cardsAcquired == usesPerGame)
            {
                Player.Ready = true;
            }
        }
    }

    protected override bool OnTriggered(object data, Notification n)
    {
        
        base.OnTriggered(data, n);
        return base.OnTriggered(data, n);
    }

    public override bool CanTarget(Card card)
    {
        if (card.cost > 3) return false;
       return base.CanTarget(card);
    }

}
