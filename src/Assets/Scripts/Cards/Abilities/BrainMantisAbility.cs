/*
 * On the master client, moves the last troop in the lane division's trash to the front of this
 * card's container, buffs it with a new copy of mantisBuff, then trashes this card.
 */
using UnityEngine;

public class BrainMantisAbility : TriggeredAbility 
{
    public BuffAbility mantisBuff;

    private BuffAbility buff;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            HiveContainer container = card.container as HiveContainer;
            // Falls back to the previous container once the card has left its hive container.
            if (!container)
                container = card.previousContainer as HiveContainer;

            DivisionLane lane = container.lane;

            Card buffCard = null;
            // Later matches overwrite earlier ones, so the last troop found wins.
            foreach (Card c in lane.Division.deck.trash)
            {
                if (c.type == CardType.TROOP)
                    buffCard = c;
            }

            if (buffCard)
            {
                targets = new Card[] { buffCard };
                buffCard.container.RemoveCard(buffCard);
                card.container.InsertCardAt(buffCard, 0);

                buff = Instantiate(mantisBuff);
                buff.card = card;
                buff.autoDestroy = true;

                buff.Resolve(targets, optionalParameter);

                //Trash self
                card.Trash();
            }
        }

        base.Resolve(targets, optionalParameter);
    }
}
