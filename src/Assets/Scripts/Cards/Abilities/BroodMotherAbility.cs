/*
 * Records the killed card while this card is revealed. On resolve, it re-adds itself to its
 * container when a proc flagged it, then adds the top card of hiveDecks[1] to that container if
 * the killed card was a troop.
 */
using UnityEngine;

public class BroodMotherAbility : TriggeredAbility 
{
    private Card cardKilled;
    private bool shouldReveal;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (shouldReveal)
        {
            shouldReveal = false;
            card.container.AddCard(card);
        }

        if (cardKilled && cardKilled.type == CardType.TROOP)
        {
            Card newCard = Game.hiveDecks[1].GetTopCard();

            card.container.AddCard(newCard);
            // Cleared so one kill adds only one card.
            cardKilled = null;
        }

        base.Resolve(targets, optionalParameter);
    }

    protected override bool ProcHandler(ProcCtx ctx)
    {
        shouldReveal = true;
        return base.ProcHandler(ctx);
    }

    protected override bool OnTriggered(object data, Notification n)
    {
        if (card.revealed)
        {
            cardKilled = ((PhotonView)data).GetComponent<Card>();
            return base.OnTriggered(data, n);
        }

        return false;
    }
}
