/*
 * Hooks the equipped troop's attack so that its next attack sets the attacked card's damage to its
 * hp. The hook is removed at the end of each combat fight.
 */
using UnityEngine;

public class DeathripperAbility : Ability, IEventListener 
{
    Card troop = null;

    protected void Start()
    {
        NotificationCenter.AddListener(this, Notification.COMBAT_FIGHT_ENDED);
    }

    protected void OnDestroy()
    {
        NotificationCenter.RemoveListener(this, Notification.COMBAT_FIGHT_ENDED);
    }

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        try
        {
            ItemCard itemCard = card as ItemCard;
            troop = itemCard.equipee;
            troop.OnAttack += this.OnAttack;
            targets = new Card[] { troop };
        }
        catch(System.Exception e)
        {
            Debug.LogException(e);
        }
        base.Resolve(targets, optionalParameter);
    }

    bool OnAttack(ProcCtx ctx)
    {
        // The handler removes itself, so only one attack is affected.
        ctx.source.OnAttack -= this.OnAttack;
        if (PhotonNetwork.isMasterClient)
            ctx.target.damage = ctx.target.hp;
        return true;
    }

    public override bool CanBePlayed
    {
        get
        {
            // Requires the base checks to pass and the equipped troop to be among the cards in
            // combat; an unequipped item cannot be played.
            if (base.CanBePlayed)
            {
                ItemCard itemCard = card as ItemCard;
                if (itemCard.equipee)
                    return Game.CardsInCombat.Contains(itemCard.equipee);
            }
            return false;
        }
    }

    public void Notify(Notification n, object data)
    {
        // Clears any hook left over when the fight ends without an attack.
        if (troop)
        {
            troop.OnAttack -= this.OnAttack;
            troop = null;
        }
    }
}
