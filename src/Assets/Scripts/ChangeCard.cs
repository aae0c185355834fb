/*
 * Swaps a card for its alternateCard when it is added to a lane, and swaps back when the alternate
 * is added or trashed to a deck, or added to a hand. Awake subscribes the handler to every
 * CardContainer present at that moment, except drawer, division, limbo and heroic containers.
 * Resolve is empty, so container events drive all of the behaviour.
 */
using UnityEngine;

using ExtensionMethods;

public class ChangeCard : TriggeredAbility
{
    public string pathSufix;

    void Awake()
    {
        // Only containers that exist when Awake runs are watched.
        var containers = FindObjectsOfType<CardContainer>();
        foreach (var c in containers)
        {
            if (c.type == ContainerType.DRAWER || c.type == ContainerType.DIVISION || c.type == ContainerType.LIMBO || c.type == ContainerType.HEROIC)
            {
                continue;
            }
            c.OnChange += ContainerChangeHandler;
        }
    }

    protected override void Start()
    {
        base.Start();
        if (!card.alternateCard)
        {
            Debug.LogError("Card does not have and alternative card");
        }
    }

    protected virtual void ContainerChangeHandler(CardContainer container, Card c, ContainerOperation op)
    {
        if (c == card && container.type == ContainerType.LANE && op == ContainerOperation.ADDED)
        {
            // Read before the swap, while previousContainer still points at the hand the card came
            // from.
            var hand = card.previousContainer as HandContainer;

            SwapCards();

            // In solo play, or when the hand belongs to the local player, the undo stack is
            // switched to the alternate card.
            if (Game.soloPlay || (hand && hand.owner.controller.IsMe))
            {
                GameController.instance.ReplaceUndoStack(card, card.alternateCard);
            }
        }

        // The alternate card coming back to a deck or hand restores the original card.
        if (c == card.alternateCard)
        {
            if (container.type == ContainerType.DECK)
            {
                if (op == ContainerOperation.ADDED || op == ContainerOperation.TRASHED)
                {
                    SwapCards(true);
                }
            }

            if (container.type == ContainerType.HAND && op == ContainerOperation.ADDED)
            {
                SwapCards(true);
            }
        }
    }
    void SwapCards(bool swapBack = false)
    {
        try
        {
            if (!swapBack)
            {
                card.AlternateCard();
            }
            else
            {
                // A swap back turns the alternate card over and then calls Ressurect(true) on it.
                card.alternateCard.AlternateCard();
                card.alternateCard.Ressurect(true);
            }
        }
        catch (System.Exception e)
        {
            // A failed swap is logged and not rethrown, so the container event continues.
            Debug.LogException(e);

        }
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
    }
}
