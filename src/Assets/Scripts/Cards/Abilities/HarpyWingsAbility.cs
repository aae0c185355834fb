using UnityEngine;
using System.Linq;

public class HarpyWingsAbility : TriggeredAbility 
{
    public string alternateHelpText;
    protected string originalHelpText;

    protected override bool OnTriggered(object data, Notification n)
    {
        // data must be a PhotonView. Only this card's own trigger counts.
        Card c = (data as PhotonView).GetComponent<Card>();

        if(c != this.card)
            return false;

        // Saved so Resolve and CanTarget can switch back from the alternate text.
        this.originalHelpText = this.targettingText;

        //Only Troops
        //There must be room in play for this to trigger
        if(Game.currentPhase == GamePhase.DEPLOY) {
            //Count how many troops there are in play
            //if theres room, trigger
            if (card.container)
            {
                foreach (Card lanecard in card.container)
                {
                    if (lanecard.type == CardType.TROOP)
                        return true;
                }
            }


            card.owner.hand.AddCard(this.card);
            return false;
        }
        else {
            //There has to be 2 or more troops in hand OR
            //there has to be a troop in the lane

            foreach (Card d in card.owner.hand)
            {
                if (d.type == CardType.TROOP)
                {
                    return base.OnTriggered(data, n);
                }
            }

            foreach(Card lanecard in card.container) {
                if(lanecard.type == CardType.TROOP)
                    return true;
            }

            card.owner.hand.AddCard(this.card);
            return false;
        }
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        this.targettingText = this.originalHelpText;
        
        if (PhotonNetwork.isMasterClient) {
            // Taken before the targets are played, since they go into it and this card returns to
            // it.
            CardContainer oldContainer = this.card.container;

            if (targets != null) {
                foreach (Card target in targets)
                {
                    target.Play(oldContainer);
                }
            }

            // With no targets, the card goes back to hand.
            if (targets == null || targets.Length == 0)
                this.card.owner.hand.AddCard(this.card);
            else
                oldContainer.AddCard(this.card);
        }

        base.Resolve(targets, optionalParameter);
    }

    public override bool CanTarget(Card card)
    {
        //Only cards in hand
        if(!card.container || card.container.type != ContainerType.HAND)
            return false;

        //Only act different if troop is selected
        if(!TroopSelected) {
            this.targettingText = this.originalHelpText;
            if (card.type != CardType.TROOP)
                return false;

            return true;
        }

        this.targettingText = this.alternateHelpText;

        // After a troop, no more troops. Picks already made stay valid, and others must be
        // non-graft equipment.
        if(card.type == CardType.TROOP)
            return false;

        //If its part of the chain return
        if(this.targets.Contains(card))
            return true;

        //Only equipment that is not a graft
        ItemCard itemCard = card as ItemCard;

        if (itemCard) {
            if (!itemCard.IsEquipment)
                return false;
            if (itemCard.traits.Contains(ItemTrait.GRAFT))
                return false;
        }
        else
            return false;

        //If there is only a trooop in play
        //cant colide or be same trait as any other item
        //in the hand
        if (this.targets.Count > 0)
        {

            foreach (Card cards in this.targets)
            {
                ItemCard itemCardToCheck = cards as ItemCard;
                // An item is refused if it shares any of Card.collidingTraits with an item already
                // picked.
                if (itemCardToCheck && itemCard.traits.Intersect(itemCardToCheck.traits.Intersect(Card.collidingTraits)).Count() > 0)
                {
                    return false;
                }
            }

        }

        return true;
    }

    private bool TroopSelected
    {
        get
        {
            if (this.targets == null)
                return false;

            foreach (Card card in this.targets)
            {
                if (card.type == CardType.TROOP)
                    return true;
            }
            return false;
        }
    }
}
