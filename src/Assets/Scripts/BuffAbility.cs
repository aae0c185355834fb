/*
 * Base class for temporary stat and keyword buffs. Resolve registers with NotificationCenter for
 * lastsUntil and, unless persistsThroughDeath, for card killed, burned and trashed, then buffs
 * each target. buffedCards records every card touched, so RemoveBuff and ClearBuff can undo
 * exactly those. Notify drops cards one by one as they leave play, clears everything at
 * lastsUntil, and raises wave-scaled bonuses at rounds 4 and 7. Only the Photon master changes
 * card stats, while every client keeps buffedCards in step.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class BuffAbility : TriggeredAbility, IEventListener {
    /// <summary>
    /// NONE means no expiry notification is registered.
    /// </summary>
    public Notification lastsUntil;

    public int powerBonus;
    public int hpBonus;
    public int armorBonus;
    public bool firstStrike;
    public bool trample;
    public bool instant;
    public bool invulnerable;

    /// <summary>
    /// When set, the GameObject is destroyed one second after the buff ends.
    /// </summary>
    public bool autoDestroy;
    public bool persistsThroughDeath;

    public List<CardType> cardTypesToBuff = new List<CardType>
    {
        CardType.TROOP, CardType.HIVE, CardType.ITEM
    };

    /// <summary>
    /// Cards currently buffed. RemoveBuff relies on it so it never undoes a buff twice.
    /// </summary>
    protected List<Card> buffedCards = new List<Card>();

    private bool inittedListeners;
    protected static List<Notification> defaultListeners = new List<Notification>
    {
        Notification.CARD_KILLED, Notification.CARD_BURNED, Notification.CARD_TRASHED,
    };

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (lastsUntil != Notification.NONE)
        {
            NotificationCenter.AddListener(this, lastsUntil);
        }

        if (!persistsThroughDeath)
        {
            AddDefaultListeners();
        }

        // targets must not be null, because both the foreach and the Length check use it directly.
        foreach (var t in targets)
        {
            Buff(t);
        }

        if(targets.Length > 1)
        {
            if (firstStrike || trample || instant)
            {
                Debug.LogWarning("Buff is buffing multiple targets, might have an issue: " + this);
            }
        }

        base.Resolve(targets, optionalParameter);
    }

    protected void AddDefaultListeners()
    {
        foreach (var n in BuffAbility.defaultListeners)
        {
            // A notification already listed in triggers is left alone, neither added here nor
            // removed in RemoveDefaultListeners.
            if (!triggers.Contains(n))
            {
                NotificationCenter.AddListener(this, n);
            }
        }
        inittedListeners = true;
    }

    protected void RemoveDefaultListeners()
    {
        foreach (var n in BuffAbility.defaultListeners)
        {
            if (!triggers.Contains(n))
            {
                NotificationCenter.RemoveListener(this, n);
            }
        }
        inittedListeners = false;
    }

    public virtual void ClearBuff()
    {
        // Works because RemoveBuff drops buffedCards[0] each pass, so an override must still call
        // base.RemoveBuff or this loop never ends.
        while (buffedCards.Count > 0)
        {
            RemoveBuff(buffedCards[0]);
        }
    }

    /// <summary>
    /// The value -99 stands for the current wave. Example: hpBonus -99 at wave 2 adds 2 hp.
    /// </summary>
    private static int GetBuff(int buff)
    {
        if (BuffAbility.IsW(buff))
        {
            return Game.wave;
        }
        return buff;
    }

    private static bool IsW(int buff)
    {
        return buff == -99;
    }

    private bool HasWBuff
    {
        get
        {
            return BuffAbility.IsW(powerBonus) || BuffAbility.IsW(hpBonus) || BuffAbility.IsW(armorBonus);
        }
    }

    /// <summary>
    /// The card is recorded on every client, but stats change only on the master.
    /// </summary>
    protected virtual void Buff(Card c)
    {
        if (!cardTypesToBuff.Contains(c.type)) return;
        buffedCards.Add(c);
        if (!PhotonNetwork.isMasterClient) return;

        // An item's stats are first taken off its equipee and added back after the change, so the
        // equipee gets exactly the difference. Example: an item with power 1 and bonus 2 gives the
        // equipee -1 then +3, a net of +2.
        var item = c as ItemCard;
        if (item && item.equipee)
        {
            item.equipee.power -= c.power;
            item.equipee.hp -= c.hp;
            item.equipee.armorValue -= c.armorValue;
        }

        c.power += BuffAbility.GetBuff(powerBonus);
        c.hp += BuffAbility.GetBuff(hpBonus);
        c.armorValue += BuffAbility.GetBuff(armorBonus);

        if (HasWBuff)
        {
            // Wave-scaled buffs listen for round starts so they can grow when the wave changes.
            NotificationCenter.AddListener(this, Notification.ROUND_STARTED);
        }

        if (firstStrike)
        {
            c.firstStriker = true;
            // Giving first strike also resets the card's combat count for the round.
            c.combatsThisRound = 0;
        }
        if (trample)
        {
            c.trampler = true;
        }
        if(instant)
        {
            c.instant = true; 
        }

        if(invulnerable)
        {
            c.invulnerable = true;
        }

        if (item && item.equipee)
        {
            item.equipee.power += c.power;
            item.equipee.hp += c.hp;
            item.equipee.armorValue += c.armorValue;
        }
    }

    protected virtual void RemoveBuff(Card c)
    {
        // Removing a card that was never buffed only logs an error.
        if (!buffedCards.Contains(c))
        {
            Debug.LogError("Buff being removed from card that wasn't buffed: " + this + " target: " + c);
            return;
        }
        buffedCards.Remove(c);
        if (!PhotonNetwork.isMasterClient) return;

        // Wave-scaled bonuses are subtracted using the wave at the time of removal.
        c.power -= GetBuff(powerBonus);
        c.hp -= GetBuff(hpBonus);
        c.armorValue -= GetBuff(armorBonus);

        var item = c as ItemCard;
        if (item && item.equipee)
        {
            item.equipee.power -= GetBuff(powerBonus);
            item.equipee.hp -= GetBuff(hpBonus);
            item.equipee.armorValue -= GetBuff(armorBonus);
        }

        if (firstStrike)
        {
            c.firstStriker = false;
        }
        if (trample)
        {
            c.trampler = false;
        }
        if(instant)
        {
            c.instant = false;
        }
        if (invulnerable)
        {
            c.invulnerable = false;
        }
    }

    public override void Notify(Notification n, object data)
    {
        // For these notifications, data is the PhotonView of the affected card.
        if (BuffAbility.defaultListeners.Contains(n))
        {
            var card = ((PhotonView)data).GetComponent<Card>();
            if (buffedCards.Contains(card))
            {
                RemoveBuff(card);
                // Once the last card is gone and listeners were added, they are removed and the
                // buff may destroy itself, and processing continues below. In every other case
                // where the card was buffed, the method returns here.
                if (buffedCards.Count <= 0)
                {
                    if (inittedListeners)
                    {
                        RemoveDefaultListeners();
                        if (autoDestroy)
                        {
                            Destroy(gameObject, 1);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
        }
        // At expiry, both listeners are removed on every client, but the stats are undone only on
        // the master.
        if (n == lastsUntil)
        {
            NotificationCenter.RemoveListener(this, lastsUntil);
            RemoveDefaultListeners();
            if (PhotonNetwork.isMasterClient)
            {
                ClearBuff();
            }
            if (autoDestroy)
            {
                Destroy(gameObject, 1);
            }
        }
        if (n == Notification.ROUND_STARTED)
        {
            if (HasWBuff && buffedCards.Count > 0)
            {
                // data is the round number. Rounds 4 and 7 each add 1 to every wave-scaled stat on
                // the buffed cards. Example: a W power buff given at wave 1 is +1, and becomes +2
                // after round 4.
                var num = (int)data;
                if (num == 4 || num == 7)
                {
                    // Change in wave
                    Debug.LogWarning("Wave changed, updating bonus from " + this, this);
                    foreach (var l in buffedCards)
                    {
                        if (IsW(powerBonus))
                        {
                            l.power += 1;
                        }
                        if (IsW(hpBonus))
                        {
                            l.hp += 1;
                        }
                        if (IsW(armorBonus))
                        {
                            l.armorValue += 1;
                        }
                    }
                }
            }
        }
        base.Notify(n, data);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Undoes any buffs still in place when the object goes away.
        ClearBuff();
    }

}
