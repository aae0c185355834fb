/*
 * Sets damage to the number of items and troops in any division's nortec slots that carry at least
 * one of traitsToSearch, then deals that damage through DirectDamage.
 */
using UnityEngine;

public class DamagePerCardInPlay : DirectDamage
{
    public ItemTrait[] traitsToSearch;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        damage = 0;
        foreach(Division d in Game.instance.orderedDivisions) {
            foreach(LaneSlot slot in d.lane.nortecSlots) {
                foreach(Card c in slot.cards) {
                    if (c.type != CardType.ITEM && c.type != CardType.TROOP)
                        continue;

                    NortecCard nc = c as NortecCard;
                    foreach(ItemTrait it in traitsToSearch) {
                        if (nc.traits.Contains(it))
                        {
                            damage++;
                            // Breaking here counts a card once even when it matches several
                            // traits; for example, three matching cards deal 3.
                            break;
                        }
                    }
                }
            }
        }

        base.Resolve(targets, optionalParameter);
    }
}
