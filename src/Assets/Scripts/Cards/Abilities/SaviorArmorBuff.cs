/*
 * A buffed card loses the buff, and on the master client gets damage equal to its hp, as soon as
 * it deals or takes combat damage. Within the wave and use limits, ProcHandler resolves the
 * ability on a card left dead by a hit, and the buff is also cleared at round end.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class SaviorArmorBuff : BuffAbility {
	/// <summary>
	/// Entries are looked up by the card's position in buffedCards, and RemoveBuff reads that index
	/// before calling base.
	/// </summary>
	List<int> combatCounts = new List<int>(); //SAVES COMBAT INFO
	protected override bool ProcHandler (ProcCtx ctx) {
		if(Game.wave < playableWave) {
			return false;
		}
		if(usesPerRound != 0 && usesThisRound >= usesPerRound) {
			return false;
		}
		if(usesPerGame > 0 && usesThisGame >= usesPerGame) {
			return false;
		}
		
		if(ctx.type == ProcType.ON_TOOK_DAMAGE && ctx.target.IsDead) {
			Resolve(new Card[]{ctx.target}, 0);
		}
		return false;
	}
	
	protected override void Buff(Card c) {
		NotificationCenter.AddListener(this, Notification.ROUND_ENDED);
		combatCounts.Add(c.combatsThisRound); //Save how many times the card can attack
		base.Buff(c);		
		c.OnTakeDamage += OnTakeDamage;
		c.OnAttack += OnAttack;
	}
	
	bool OnTakeDamage(ProcCtx ctx) {
		if(!ctx.isCombatDmg)
			return false;
		RemoveBuff(ctx.target);
		return false;
	}
	
	bool OnAttack(ProcCtx ctx) {
		if(!ctx.isCombatDmg)
			return false;
		RemoveBuff(ctx.source);
		return false;
	}
	
	protected override void RemoveBuff(Card c) {
		// Removing an unbuffed card only logs an error, leaving combatCounts untouched.
		if(!buffedCards.Contains(c)) {
			Debug.LogError("Trying to remove Savior from a not-buffed card!");
			return;
		}
		c.OnTakeDamage -= OnTakeDamage;
		c.OnAttack -= OnAttack;
		int index = buffedCards.IndexOf(c);
		combatCounts.RemoveAt(index); //clear save damage
		
		base.RemoveBuff(c);
		if(PhotonNetwork.isMasterClient) {
			//damage the card
			c.damage = c.hp; //We will never use armor anyway...
		}
	}
	
	public override void Notify (Notification n, object data) {
		// Once nothing is buffed, stops listening for lastsUntil.
		if(buffedCards.Count == 0) {
			NotificationCenter.RemoveListener(this, lastsUntil);
		}
		
		if(n == Notification.ROUND_ENDED) ClearBuff();
	}
}
