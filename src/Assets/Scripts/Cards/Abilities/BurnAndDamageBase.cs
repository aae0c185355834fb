using UnityEngine;

public class BurnAndDamageBase : BaseDamageAbility 
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Card stunnedCard = targets[1];
        stunnedCard.Burn();

        base.Resolve(new Card[] { stunnedCard }, optionalParameter);
    }
}
