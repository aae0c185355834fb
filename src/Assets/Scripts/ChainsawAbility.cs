/*
 * A buff that always lands on the equipee of its item, whatever targets are passed in. It can be
 * played only when the base rules allow and that equipee is currently in combat.
 */
using UnityEngine;

public class ChainsawAbility : BuffAbility {

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Card[] targs = new Card[1];
        targs[0] = (card as ItemCard).equipee;
        base.Resolve(targs, optionalParameter);
    }

    public override bool CanBePlayed
    {
        get
        {
            if(base.CanBePlayed)
            {
                var citem = card as ItemCard;
                if(citem.equipee)
                {
                    return Game.CardsInCombat.Contains(citem.equipee);
                }
            }
            return false;
        }
    }
}
