/*
 * Burns the second target card, then deals base damage with the burned card as the only target.
 */
using UnityEngine;

public class BurnAndDamageBase : BaseDamageAbility 
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Card burnedCard = targets[1];
        burnedCard.Burn();

        base.Resolve(new Card[] { burnedCard }, optionalParameter);
    }
}
