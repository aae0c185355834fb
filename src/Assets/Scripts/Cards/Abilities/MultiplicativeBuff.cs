/*
 * Awake keeps the configured bonuses as multipliers, and each Buff recomputes them from the
 * target's stats, so a power bonus of 2 on a card with power 3 grants 6.
 */
using UnityEngine;

public class MultiplicativeBuff : BuffAbility {
	int originalPowerBuff, originalHPBuff, originalArmorBuff;
	void Awake () {
		originalPowerBuff = powerBonus;
		originalHPBuff = hpBonus;
		originalArmorBuff = armorBonus;
	}
	
	protected override void Buff(Card c)
	{
		powerBonus = originalPowerBuff * c.power;
		hpBonus = originalHPBuff * c.hp;
		armorBonus = originalArmorBuff * c.armorValue;
		base.Buff (c);
	}
}
