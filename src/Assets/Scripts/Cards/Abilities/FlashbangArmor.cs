/*
 * Playable only during the reveal combat phase against targets that have a reveal effect. On the
 * master client, it cancels their reveals and deals selfDamage to the troop wearing this item.
 */
using UnityEngine;

public class FlashbangArmor : Ability
{
    public int selfDamage = 2;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            foreach (Card target in targets)
                target.revealCanceled = true;

            ItemCard itemCard = this.card as ItemCard;
            // Self-damage is skipped when the card is not an equipped ItemCard.
            if(itemCard && itemCard.equipee)
                itemCard.equipee.TakeDamage(card, selfDamage, true, false);
        }

        base.Resolve(targets, optionalParameter);
    }

    public override bool CanTarget(Card card)
    {
        if (!card.HasRevealFX)
            return false;

        return base.CanTarget(card);
    }

    public override bool CanBePlayed
    {
        get
        {
            if (Game.combatPhase != CombatPhase.REVEAL)
                return false;

            return base.CanBePlayed;
        }
    }
}
