/*
 * Master-client only: buffs the card directly after this one in its hive container, then moves
 * this ability under that card's transform.
 */
using UnityEngine;

public class BuffNextAbility : BuffAbility
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        Card c = null;
        HiveContainer container = this.card.container as HiveContainer;

        if (container)
        {
            int i = container.cards.IndexOf(this.card);
            // Example: at index 2, Count must exceed 3.
            if (container.Count > i + 1)
                c = container[i + 1];
        }
        else
            Debug.LogError("Cant find Container");

        if (c)
        {
            base.Resolve(new Card[] { c }, optionalParameter);
            transform.parent = c.transform;
        }
    }
}
