/*
 * Base for abilities fired by game notifications or by card proc events. InitAbility subscribes to
 * each listed notification and hooks ProcHandler onto the card event matching each proc type;
 * FinalizeAbility undoes both. A flag keeps either method from running twice in a row. Both entry
 * points record their context first. Then, only on the master client and within wave and use
 * limits, they resolve directly for enemy hive cards or announce ABILITY_TRIGGERED to all clients.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggeredAbility : Ability, IEventListener {
  /// <summary>
  /// Notifications that fire the ability; ABILITY_PLAYED is appended when triggerOnAbilityPlayed is
  /// set.
  /// </summary>
  public List<Notification> triggers;
  /// <summary>
  /// Card events that hook ProcHandler, with one event per ProcType case.
  /// </summary>
  public List<ProcType> procs;
  /// <summary>
  /// When set, the ability also fires when an ability of this same card is played.
  /// </summary>
  public bool triggerOnAbilityPlayed = false;

  /// <summary>
  /// Last proc context and notification data, stored before any check so subclasses can read them,
  /// even on clients that then return false.
  /// </summary>
  protected ProcCtx procCtx;
  protected object notificationData;
  protected Notification lastNotification;
  protected bool procHandlerInitialized = false;

  public void InitAbility() {
    // Guard so repeated calls don't subscribe the handlers more than once.
    if (procHandlerInitialized) {
      return;
    }
    if (triggerOnAbilityPlayed) {
      // The trigger is added to the list itself, so FinalizeAbility also removes its listener.
      triggers.Add(Notification.ABILITY_PLAYED);
    }
    foreach (Notification n in triggers) {
      NotificationCenter.AddListener(this, n);
    }
    foreach (ProcType n in procs) {
      // Proc types without a case here are ignored; ON_BASE_DAMAGE maps to the card's OnOverrun
      // event.
      switch(n) {
        case ProcType.ON_TOOK_DAMAGE:
          card.OnTakeDamage += ProcHandler;
          break;
        case ProcType.ON_ATTACK:
          card.OnAttack += ProcHandler;
          break;
        case ProcType.ON_DEATH:
          card.OnDeath += ProcHandler;
          break;
        case ProcType.ON_REVEAL:
          card.OnReveal += ProcHandler;
          break;
        case ProcType.ON_BEFORE_REVEAL:
          card.OnBeforeReveal += ProcHandler;
          break;
        case ProcType.ON_KILL:
          card.OnKill += ProcHandler;
          break;
        case ProcType.ON_BASE_DAMAGE:
          card.OnOverrun += ProcHandler;
          break;
        case ProcType.ON_ATTACK_DAMAGE:
          card.OnAttackDamage += ProcHandler;
          break;
        case ProcType.ON_BEFORE_ATTACK:
          card.OnBeforeAttack += ProcHandler;
          break;
        case ProcType.ON_AFTER_DEATH:
          card.OnAfterDeath += ProcHandler;
          break;
        case ProcType.ON_BEFORE_TAKE_DAMAGE:
          card.OnBeforeTakeDamage += ProcHandler;
          break;
        case ProcType.ON_WILL_KILL:
          card.OnWillKill += ProcHandler;
          break;
      }
    }
    procHandlerInitialized = true;
  }

  /// <summary>
  /// Mirror of InitAbility. It acts only after an init and resets the flag so InitAbility can
  /// subscribe again.
  /// </summary>
  public void FinalizeAbility() {
    if (!procHandlerInitialized) {
      return;
    }
    foreach (Notification n in triggers) {
      NotificationCenter.RemoveListener(this, n);
    }
    foreach (ProcType n in procs) {
      switch(n) {
        case ProcType.ON_TOOK_DAMAGE:
          card.OnTakeDamage -= ProcHandler;
          break;
        case ProcType.ON_ATTACK:
          card.OnAttack -= ProcHandler;
          break;
        case ProcType.ON_DEATH:
          card.OnDeath -= ProcHandler;
          break;
        case ProcType.ON_REVEAL:
          card.OnReveal -= ProcHandler;
          break;
        case ProcType.ON_BEFORE_REVEAL:
          card.OnBeforeReveal -= ProcHandler;
          break;
        case ProcType.ON_KILL:
          card.OnKill -= ProcHandler;
          break;
        case ProcType.ON_BASE_DAMAGE:
          card.OnOverrun -= ProcHandler;
          break;
        case ProcType.ON_ATTACK_DAMAGE:
          card.OnAttackDamage -= ProcHandler;
          break;
        case ProcType.ON_BEFORE_ATTACK:
          card.OnBeforeAttack -= ProcHandler;
          break;
        case ProcType.ON_AFTER_DEATH:
          card.OnAfterDeath -= ProcHandler;
          break;
        case ProcType.ON_BEFORE_TAKE_DAMAGE:
          card.OnBeforeTakeDamage -= ProcHandler;
          break;
        case ProcType.ON_WILL_KILL:
          card.OnWillKill -= ProcHandler;
          break;
      }
    }
    procHandlerInitialized = false;
  }

  /// <summary>
  /// Subscriptions begin when the component starts; subclasses overriding Start must call this or
  /// InitAbility themselves.
  /// </summary>
  protected virtual void Start() {
    InitAbility();
  }

  /// <summary>
  /// The return value tells the event source whether the ability fired; non-master clients always
  /// get false.
  /// </summary>
  protected virtual bool ProcHandler(ProcCtx ctx) {
    this.procCtx = ctx;
    if (!PhotonNetwork.isMasterClient) {
      return false;
    }
    // The ability stays inert before its playable wave.
    if (Game.wave < playableWave) {
      return false;
    }
    // A usesPerRound of 0 means unlimited, while usesPerGame counts only when positive; for
    // example, usesPerRound 1 with usesThisRound 1 blocks the proc.
    if (usesPerRound != 0 && usesThisRound >= usesPerRound) {
      return false;
    }
    if (usesPerGame > 0 && usesThisGame >= usesPerGame) {
      return false;
    }
    // Enemy hive cards resolve at once, with source and target as targets, and other hive cards
    // never fire. All remaining cards announce ABILITY_TRIGGERED with this ability's Index, so
    // every client handles the trigger.
    if (card.type == CardType.HIVE) {
      if (!(card is Enemy)) {
        return false;
      }
      Resolve(new Card[]{ctx.source, ctx.target}, 0);
      return true;
    }
    NotificationCenter.NetAnnounce(Notification.ABILITY_TRIGGERED, card, Index, PhotonTargets.All);
    return true;
  }

  protected virtual bool OnTriggered(object data, Notification n) {
    this.notificationData = data;
    this.lastNotification = n;
    if (!PhotonNetwork.isMasterClient) {
      return false;
    }
    if (Game.wave < playableWave) {
      return false;
    }
    if (usesPerRound != 0 && usesThisRound >= usesPerRound) {
      return false;
    }
    if (usesPerGame > 0 && usesThisGame >= usesPerGame) {
      return false;
    }
    if (card.type == CardType.HIVE) {
      if (!(card is Enemy)) {
        return false;
      }
      // For notification triggers, enemy hive cards resolve on themselves alone.
      Resolve(new Card[]{card}, 0);
      return true;
    }
    NotificationCenter.NetAnnounce(Notification.ABILITY_TRIGGERED, card, Index, PhotonTargets.All);
    return true;
  }

  public virtual void Notify(Notification n, object data) {
    // ABILITY_PLAYED data is an object array whose first item is the played card's PhotonView; the
    // ability fires only when that card is this one.
    if (triggerOnAbilityPlayed && n == Notification.ABILITY_PLAYED) {
      try {
        Card abilityCard = ((data as object[])[0] as PhotonView).GetComponent<Card>();
        if (this.card == abilityCard) {
          this.OnTriggered(data, n);
        }
      } catch (System.Exception e) {
        Debug.LogException(e);
      }
    } else {
      // Other notifications fire the ability only if they are listed in triggers.
      if (triggers.Contains(n)) {
        OnTriggered(data, n);
      }
    }
  }

  /// <summary>
  /// Any trigger or proc makes the ability count as playable, whatever the base rules say.
  /// </summary>
  public override bool CanBePlayed {
    get {
      if (triggers.Count > 0 || procs.Count > 0) {
        return true;
      }
      return base.CanBePlayed;
    }
  }

  /// <summary>
  /// Unregisters this listener from the notification center; card event hooks are released by
  /// FinalizeAbility.
  /// </summary>
  protected virtual void OnDestroy() {
    NotificationCenter.RemoveListener(this);
  }
}
