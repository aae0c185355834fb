/*
 * Sets the card's power to its Start-time power plus its current damage, and resolves only when
 * that value has changed.
 */
using UnityEngine;

public class BerserkerAbility : TriggeredAbility 
{
    private int originalPower;

    protected override void Start()
    {
        base.Start();
        this.originalPower = card.power;
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (card.power != this.originalPower + card.damage)
        {
            // Example: power 2 at Start with 3 damage gives 5.
            card.power = this.originalPower + card.damage;
        
            base.Resolve(targets, optionalParameter);
        }
    }
}
