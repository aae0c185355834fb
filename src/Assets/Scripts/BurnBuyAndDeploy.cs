/*
 * A triggered ability that fires only for notifications about its own card. The player picks cards
 * costing at most maxCost that don't come from a later wave. On resolve, the master gives each
 * target to this card's owner and plays it into the container this card occupies, then burns this
 * card.
 */
using UnityEngine;
using ExtensionMethods;

public class BurnBuyAndDeploy : TriggeredAbility

{
    public int maxCost = 3;

    protected override bool OnTriggered(object data, Notification n)
    {
        var target = (data as PhotonView).GetComponent<Card>();
        // The notification data is the PhotonView of the card concerned.
        if (target != card) return false;
        return base.OnTriggered(data, n);
    }

    public override void CancelTargeting()
    {
        // Cancelling puts the card back in its previous container before clearing targets.
        card.previousContainer.AddCard(card);
        base.CancelTargeting();
    }

    public override bool CanTarget(Card card)
    {
        if (card.cost > maxCost)
        {
            return false;
        }
        if (card.wave > Game.wave)
        {
            return false;
        }
        return base.CanTarget(card);
    }
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // The container is captured before Burn, which moves the card away.
            var previousContainer = card.container;
            foreach (var c in targets)
            {
                c.Owner = card.owner;
                c.Play(previousContainer);
            }
            card.Burn();
        }
        base.Resolve(targets, optionalParameter);
    }
}
