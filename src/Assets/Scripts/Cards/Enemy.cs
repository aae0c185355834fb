/*
 * Enemy cards are never playable. Trashing one unequips it, burns it, announces CARD_TRASHED and,
 * one frame later, finalizes its triggered abilities.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enemy : Card {

    public bool boss;

    public override void Trash(CardContainer target, bool force = false) {
        UnequipAll();
        Burn();
        NotificationCenter.NetAnnounce(Notification.CARD_TRASHED, this);
        StartCoroutine(DoFinalize());
    }

    private IEnumerator DoFinalize() {
        // Finalizing waits a frame; entries that aren't TriggeredAbility are logged and skipped.
        yield return null;
        foreach (Ability a in triggeredAbilities) {
            TriggeredAbility ta = a as TriggeredAbility;
            if (!ta)
            {
                Debug.LogErrorFormat(a, "'{0}' isnt a {1}",a, typeof(TriggeredAbility));
                continue;
            }
            ta.FinalizeAbility();
        }
    }

    public override bool CanPlay {
        get {
            return false;
        }
    }
}
