/*
 * Applies DamagePrevention to the equipped troop of this item card instead of to the chosen
 * targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipDmgPrevention : DamagePrevention
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        ItemCard itemCard = this.card as ItemCard;
        List<Card> newTargets = new List<Card>();
        newTargets.Add(itemCard.equipee);
        base.Resolve(newTargets.ToArray(), optionalParameter);
    }
}
