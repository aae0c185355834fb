/*
 * A buff aimed at whoever is equipped with this item, ignoring the targets passed in; every card
 * it buffs then takes selfDamage from the item.
 */
using UnityEngine;

public class AtlasArmorBuff : BuffAbility {
    public int selfDamage = 2;
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        Card[] targs = new Card[1];
        targs[0] = (card as ItemCard).equipee;
        base.Resolve(targs, optionalParameter);
    }

    protected override void Buff(Card c)
    {
        base.Buff(c);
        c.TakeDamage(card, selfDamage);
    }
}
