/*
 * Bundles the two opposing cards and their lane for one combat, and stores itself as both cards'
 * lastCombat.
 */
using UnityEngine;

public class CombatCtx
{
    public Card hiveCard;
    public Card nortecCard;
    public DivisionLane lane;

    public bool hiveAttacks;
    public bool nortecAttacks;

    public CombatCtx(Card h, Card n, DivisionLane l)
    {
        hiveCard = h;
        nortecCard = n;
        lane = l;

        hiveCard.lastCombat = nortecCard.lastCombat = this;
    }
}
