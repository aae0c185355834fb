/*
 * Each buffed card gains its own instance of a damage ability, added to its triggered abilities,
 * then finalized and destroyed when the buff is removed.
 */
using UnityEngine;

public class NanoSurgeBuff : BuffAbility {
	public string damageTargettingText;
	public int damage = 2;
	public TriggeredAbility damageAbilityPrefab;
	TriggeredAbility damageAbility;
	protected override void Buff (Card c)
	{
		base.Buff (c);
		//add damage ability to card.
		damageAbility = Instantiate(damageAbilityPrefab);
		damageAbility.card = c;
		c.triggeredAbilities.Add(damageAbility);
	}
	
	protected override void RemoveBuff(Card c) {
		base.RemoveBuff(c);
		
		damageAbility.FinalizeAbility();
		c.triggeredAbilities.Remove(damageAbility);
		Destroy(damageAbility);
	}
}
