/*
 * When its proc fires and the wave, per-round and per-game limits allow, it resolves directly. It
 * resurrects the equipped troop and sets its damage so that ressurectionHP health is left.
 */
using UnityEngine;


public class EquipRessurectionAbility : TriggeredAbility {
    public int ressurectionHP = 1;
    public bool shiftBack = false;

    public override void Resolve(Card[] targets, int optionalParameter) {
        Card[] newTargets = new Card[1];

        ItemCard itemCard = this.card as ItemCard;

        if (!itemCard || !itemCard.equipee) {
            Debug.LogError("EquipRessurectionAbility is not on an ItemCard or ItemCard not equipped!!");
            return;
        }

        newTargets[0] = itemCard.equipee;
        newTargets[0].Ressurect(true);

        // Example: hp 5 with ressurectionHP 1 gives damage 4.
        newTargets[0].damage = newTargets[0].hp - ressurectionHP;

        if (shiftBack)
            throw new System.NotImplementedException();

        base.Resolve(newTargets, optionalParameter);
    }

    protected override bool ProcHandler(ProcCtx ctx) {
        if (Game.wave < playableWave)
            return false;

        // A usesPerRound of 0 means no per-round limit, while usesPerGame only limits when it is
        // above 0.
        if (usesPerRound != 0 && usesThisRound >= usesPerRound)
            return false;

        if (usesPerGame > 0 && usesThisGame >= usesPerGame)
            return false;

        Resolve(new Card[] { ctx.source }, 0);

        return false;
    }
}
