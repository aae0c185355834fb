/*
 * Shields chosen cards against the first non-combat hive damage during the reveal step: up to
 * damageToPrevent points are cancelled and the hive source takes damage in return. Each target's
 * hook is dropped after that first hit, and any hooks still in place are cleared when a combat
 * fight ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class RevealDamagePrevention : Ability , IEventListener
{
	public AbilityEffect damageFX;
	public int damageToPrevent = 2;
	public int damage = 2;
	/// <summary>
	/// Cards still hooked, so that fight end can unhook them.
	/// </summary>
	List<Card> protectedCards = new List<Card>();
	void Start () {
		NotificationCenter.AddListener(this, Notification.COMBAT_FIGHT_ENDED);
	}
	
	void OnDestroy() {
		NotificationCenter.RemoveListener(this, Notification.COMBAT_FIGHT_ENDED);
	}
	
	public override void Resolve (Card[] targets, int optionalParameter) {
		foreach(Card target in targets) {
			protectedCards.Add(target);
			target.OnBeforeTakeDamage += OnBeforeTakeDamage;
		}
		
		base.Resolve (targets, optionalParameter);
	}
	
	bool OnBeforeTakeDamage(ProcCtx ctx) {
		if(Game.combatPhase != CombatPhase.REVEAL) {
			return false;
		}
		if(ctx.source.type != CardType.HIVE) { //only  hives
			return false;
		}
		if(ctx.isCombatDmg) {
			return false;
		}
		// Zero damage leaves the hook in place for a later hit.
		if(ctx.damage <= 0) { //This means the attacker wont deal damage...
			return false;
		}
		ctx.target.OnBeforeTakeDamage -= OnBeforeTakeDamage;
		protectedCards.Remove(ctx.target);
		//Reduce the damage ony during the attack phase
		if(PhotonNetwork.isMasterClient) {
			int exDamagePrevented = 0;
			// Prevention drains excess damage first: with 2 to prevent, excess 1 and damage 3,
			// excess becomes 0 and damage becomes 2.
			if(ctx.excessDamage > 0) {
				int prevented = Mathf.Min(ctx.excessDamage, damageToPrevent);
				ctx.excessDamage -= prevented;
				exDamagePrevented += prevented;
			}
			if(damageToPrevent > exDamagePrevented) {
				int prevented = Mathf.Min(ctx.damage, damageToPrevent - exDamagePrevented);
				ctx.damage -= prevented;
			}
			ctx.source.TakeDamage(card, damage, true, false);
		}
		if(damageFX) {
			damageFX.Play(ctx.source, ctx.target);
		}
		return true;
	}
	
	public override bool CanBePlayed { 
		get {
			if(Game.currentPhase != GamePhase.COMBAT) {
				return false;
			}
			if(Game.combatPhase != CombatPhase.REVEAL) {
				return false;
			}
			return base.CanBePlayed;
		}
	}
	
	/// <summary>
	/// Only COMBAT_FIGHT_ENDED is subscribed, so any call clears the hooks.
	/// </summary>
	public void Notify (Notification n, System.Object data){
		//remove all the hooks...
		foreach(Card card in protectedCards) {
			if(card)
				card.OnBeforeTakeDamage -= OnBeforeTakeDamage;
		}
		protectedCards.Clear();
	}
}
