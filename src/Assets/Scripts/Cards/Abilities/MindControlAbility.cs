/*
 * Protects targets for one hit, then lets the player turn a hive card on other hive cards. The
 * first Resolve hooks each target's OnBeforeTakeDamage and listens for fight end, phase end and
 * hive-card highlights. On a protected card's first hit, the master client draws the current
 * wave's top hive card, cancels damage worth half its hp and announces a highlight that sets
 * topEnemy on clients. A second Resolve then deals half that enemy's power to the chosen hive
 * cards and trashes it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class MindControlAbility : TriggeredAbility, IEventListener {

	[TextArea(2, 5)]
	public string alternateHelpText;
	
	protected string originalHelpText;
	public AbilityEffect alternateFX;
	private Enemy topEnemy;
	
	/// <summary>
	/// Targets of the first Resolve, kept so Notify can unhook them.
	/// </summary>
	Card[] protectedCards;
	
	protected override void Start()
	{
		originalHelpText = targettingText;
		base.Start();
	}
	
	//Must be invoked from the master client
	public override void Resolve (Card[] targets, int optionalParameter) {
		// No enemy drawn yet means this is the initial play; otherwise it is the follow-up against
		// the chosen hive cards.
		if(!topEnemy) {
			foreach(Card target in targets) {
				target.OnBeforeTakeDamage += OnBeforeTakeDamage;
			}
			protectedCards = targets;
			
			card.triggeredAbilities.Add(this);
			NotificationCenter.AddListener(this, Notification.COMBAT_FIGHT_ENDED);
			NotificationCenter.AddListener(this, Notification.PHASE_ENDED);
			NotificationCenter.AddListener(this,Notification.HIVE_CARD_HIGHLIGHTED);
			base.Resolve (targets, optionalParameter);
		}
		else { //ability completed, deal damage and remove the card
			if(PhotonNetwork.isMasterClient) {
				// Half the enemy's power, rounded up: power 5 gives 3 damage to each target.
				int halfPower = Mathf.CeilToInt(topEnemy.power / 2f);
				foreach(Card target in targets) {
					target.TakeDamage(card, halfPower, true, false);
				}
			}
			if(alternateFX) {
				alternateFX.Play(new List<Card>(targets), topEnemy);
			}
			if(PhotonNetwork.isMasterClient) {
				RemoveEnemy();
			}
			targettingText = originalHelpText;
			topEnemy = null;
		}
	}
	
	public override bool CanBePlayed { get {
			if(Game.combatPhase == CombatPhase.COMBAT_START) {
				return false;
			}
			if(topEnemy) {
				targettingText = alternateHelpText;
				return true;
			}
			return base.CanBePlayed;
		} 
	}
	//Called before the card actually damaged
	bool OnBeforeTakeDamage(ProcCtx ctx) {
		ctx.target.OnBeforeTakeDamage -= OnBeforeTakeDamage;
		if(PhotonNetwork.isMasterClient) {
			topEnemy = Game.hiveDecks[Game.wave - 1].GetTopCard() as Enemy;
			
			//first try to remove the damage from the excess pool of damage,
			int hp2Recover = Mathf.CeilToInt(topEnemy.hp/2f);
			// Excess damage is consumed first: enemy hp 5 gives 3 to recover, so with excess 1 and
			// damage 4, excess drops to 0 and damage to 2.
			for(; hp2Recover > 0 && ctx.excessDamage > 0; hp2Recover--) {
				ctx.excessDamage--;
			}
			//Next try to remove the damage from the normal damage pool
			int damageRemoved = 0;
			while(hp2Recover > 0 && ctx.damage > 0) {
				ctx.damage--;
				hp2Recover--;
				damageRemoved++;
			}
			
			// Passing this card's view id lets each client's Notify check that the highlight
			// belongs to this ability before adopting the enemy.
			NotificationCenter.NetAnnounce(Notification.HIVE_CARD_HIGHLIGHTED, 
				topEnemy, card.photonView.viewID, PhotonTargets.All);
			
			NotificationCenter.NetAnnounce(Notification.ABILITY_TRIGGERED, 
				card, Index, PhotonTargets.All);
			
		}
		
		if(fx) {
			List<Card> targets = new List<Card>();
			targets.Add(ctx.target);
			fx.Play(targets, topEnemy);
		}
		
		return true;
	}
	
	public override bool CanTarget (Card card) {
		// During the follow-up, only revealed hive cards in a container, other than the drawn
		// enemy, can be chosen.
		if(topEnemy) {
			return card.type == CardType.HIVE && 
				   card.revealed &&
				   card != topEnemy && card.container;
		}
		return base.CanTarget(card);
	}
	public override void Notify (Notification n, System.Object data) {
		// Fight or phase end tears down every hook and listener from the first Resolve, whether or
		// not a protected card was hit.
		if(n == Notification.COMBAT_FIGHT_ENDED || n == Notification.PHASE_ENDED) {
			//If its the enemy, or the targets didnt receive damage
			foreach(Card target in protectedCards) {
				target.OnBeforeTakeDamage -= OnBeforeTakeDamage;
			}
			NotificationCenter.RemoveListener(this, Notification.COMBAT_FIGHT_ENDED);
			NotificationCenter.RemoveListener(this, Notification.PHASE_ENDED);
			NotificationCenter.RemoveListener(this, Notification.HIVE_CARD_HIGHLIGHTED);
			topEnemy = null;
			card.triggeredAbilities.Remove(this);
			targettingText = originalHelpText;
			
		} if(n == Notification.HIVE_CARD_HIGHLIGHTED) {
			// The payload holds the enemy's view in slot 0 and the owning card's view id in slot
			// 1.
			object[] array = (object[])data;
			Card myCard = PhotonView.Find((int)array[1]).GetComponent<Card>();
			if(myCard == card) {
			topEnemy = (array[0] as PhotonView).GetComponent<Enemy>();
			targettingText = alternateHelpText;
			NotificationCenter.RemoveListener(this, Notification.HIVE_REVEALED);
			}
		}
		base.Notify (n, data);
	}
	
	void RemoveEnemy() {
		if(topEnemy) {
			topEnemy.Trash(null);
			topEnemy = null;
		}
	}
	
	public override void CancelTargeting ()
	{
		RemoveEnemy();
		base.CancelTargeting();
	}
	protected override bool OnTriggered (object data, Notification n) {
		//DO NOTHING We are not interested in receiving scout cards
		Debug.LogError("Anyone calling me?");
		return true;
	}
}
