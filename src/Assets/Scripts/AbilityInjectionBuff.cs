/*
 * This buff also gives each buffed card a fresh copy of abilityToInject on top of the normal stat
 * buff. It skips a card that already has a TriggeredAbility of the same type, a subclass of it, or
 * a superclass of it. Each injected copy is tracked, so RemoveBuff detaches and destroys only the
 * copy this buff added.
 */
using UnityEngine;

using System.Collections.Generic;
using ExtensionMethods;

public class AbilityInjectionBuff : BuffAbility {
    public TriggeredAbility abilityToInject;
    /// <summary>
    /// One list shared by every card this buff has touched.
    /// </summary>
    List<TriggeredAbility> injectedAbilities = new List<TriggeredAbility>();

    protected override void Buff(Card c)
    {
        base.Buff(c);

        foreach (var ability in c.triggeredAbilities)
        {
            var a = ability as TriggeredAbility;
            if (!a) continue;
            // Example: if abilityToInject is a subclass of an ability the card already has,
            // nothing is injected, although base.Buff has already run.
            if (a.GetType() == abilityToInject.GetType() || a.GetType().IsSubclassOf(abilityToInject.GetType()) || abilityToInject.GetType().IsSubclassOf(a.GetType()))
            {
                // We already have this ability or a super/subset of it.
                return;
            }
        }

        // The copy becomes a child of the target card, and its card field is set before
        // InitAbility runs.
        var newAbility = Instantiate(this.abilityToInject) as TriggeredAbility;
        newAbility.card = c;
        newAbility.transform.parent = c.transform;
        newAbility.transform.localPosition = Vector3.zero;
        newAbility.InitAbility();
        injectedAbilities.Add(newAbility);
        c.triggeredAbilities.Add(newAbility);
    }

    protected override void RemoveBuff(Card c)
    {
        base.RemoveBuff(c);

        // At most one ability is removed. The break right after changing the list also stops the
        // foreach from moving on over a list it has just modified.
        foreach (TriggeredAbility ability in c.triggeredAbilities)
        {
            if (injectedAbilities.Contains(ability))
            {
                c.triggeredAbilities.Remove(ability);
                injectedAbilities.Remove(ability);
                Destroy(ability.gameObject);
                break;
            }
        }
    }
}
