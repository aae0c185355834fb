/*
 * A DmgOnTrigger on an item that fires only while the item's equipee is in combat. Its damage goes
 * to the first card in combat that isn't the equipee.
 */
using System;
using ExtensionMethods;
using UnityEngine;

public class CerberusDmgTrigger : DmgOnTrigger
{
    ItemCard armBlades;
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        // If no other card is in combat, the base receives an array holding null.
        Card otherCard = null;
        foreach(var c in Game.CardsInCombat)
        {
            if (c != ArmBlades.equipee)
            {
                otherCard = c;
                break;
            }
        }

        base.Resolve(new Card[] { otherCard }, optionalParameter);
    }
    protected override bool OnTriggered(object data, Notification n)
    {
        if (Game.CardsInCombat.Contains(ArmBlades.equipee))
        {
            return base.OnTriggered(data, n);
        }
        return false;

    }

    ItemCard ArmBlades
    {
        // The cast to ItemCard is done once and cached.
        get { if (!armBlades) { armBlades = card as ItemCard; } return armBlades; }
    }
}
