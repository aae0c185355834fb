using UnityEngine;

/// <summary>
/// Buffs cards so that whoever attacks causes the card in front to get armor
/// </summary>
public class MedusaAbility : BuffAbility {
	public AbilityEffect damageFX;
	
	/// <summary>
	/// Each Buff subscribes once and each RemoveBuff unsubscribes, so each buffed card procs at
	/// most once.
	/// </summary>
	protected override void Buff (Card c) {
		base.Buff (c);
		c.OnTakeDamage += OnTakeDamage;
	}
	protected override void RemoveBuff(Card c) {
		base.RemoveBuff(c);
		c.OnTakeDamage -= OnTakeDamage;
	}
	
	//it will never be the case that we reach this callback and the attacker
	//doesn't have a card in front, all eligible cards get this ab.
	private bool OnTakeDamage(ProcCtx ctx) {
		Card otherTarget = null;
		try {
			//Get the card in front of this one.
			HiveContainer lane = ctx.target.container as HiveContainer;
			int index = lane.IndexOf(ctx.target);
			// The card in front is at index + 1. With 3 cards and the target at 2, there is none.
			if(lane.Count <= index + 1) return false; //No card in front
			otherTarget = lane[index + 1];
			
			//Deal the damage to this card too			
			if(PhotonNetwork.isMasterClient) {
				otherTarget.TakeDamage(card, -armorBonus, false, false);
			}
		} catch (System.Exception err) {
			Debug.LogException(err);
			return false;
		}
		
		//Remove our buff, fx is played here, but not synchronized.
		RemoveBuff(ctx.target);
		if(damageFX) { //auch, this doesn't get synchronized...
			damageFX.Play(ctx.target, card);
			if(otherTarget){
				damageFX.Play(otherTarget, card);
			}
		}
		
		return true;
	}
}
