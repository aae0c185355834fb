/*
 * A cost reduction limited to cards whose cost is above minCost, and only to cards whose wave has
 * already been reached. After resolving, the master burns the card that carried it.
 */
using ExtensionMethods;
using UnityEngine;

public class BurnReductionAbility : CostReductionAbility
{
    /// <summary>
    /// Never assigned here, so it stays 0, and cards costing 0 or less are neither targeted nor
    /// reduced.
    /// </summary>
    private int minCost;
    public BurnReductionAbility()
    {

    }

    protected override void Buff(Card c)
    {
        if (c.cost > minCost)
        {
            base.Buff(c);
        }
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        // The reductions are applied before the card is burned.
        base.Resolve(targets, optionalParameter);
        if (PhotonNetwork.isMasterClient)
        {
            card.Burn();
        }
    }

    public override bool CanTarget(Card card)
    {
        if(card.cost <= minCost)
        {
            return false;
        }
        if(card.wave > Game.wave)
        {
            return false;
        }
        return base.CanTarget(card);
    }

}
