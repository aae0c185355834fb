/*
 * On the master, each Division among the targets draws cardsToDraw cards, and any other target is
 * ignored. Use counting then happens through the base Resolve.
 */
using UnityEngine;
using ExtensionMethods;

public class CardDrawAbility : Ability {
    public int cardsToDraw = 1;
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            foreach (var t in targets)
            {
                var divT = t as Division;
                if (divT)
                {
                    for (int i = 0; i < cardsToDraw; i++)
                    {
                        divT.DrawCard();
                    }
                }
            }
        }
        base.Resolve(targets, optionalParameter);
    }
}
