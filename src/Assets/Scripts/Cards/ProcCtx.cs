/*
 * Carries one proc event: the card that caused it, the card it hits, its type and any damage
 * amounts, with a copy constructor that duplicates every field and a ToString for logging.
 */
using UnityEngine;

public class ProcCtx
{
    public Card source;
    public Card target;
    public ProcType type;

    public int damage;
    public int excessDamage;
    public bool isCombatDmg;

    /// <summary>
    /// Damage, excess damage and the combat flag default to zero and false, so procs without damage
    /// need only source, target and type.
    /// </summary>
    public ProcCtx(Card source, Card target, ProcType type, int dmg = 0, bool isCombatDmg = false, int excessDmg = 0)
    {
        this.source = source;
        this.target = target;
        this.type = type;
        this.damage = dmg;
        this.excessDamage = excessDmg;
        this.isCombatDmg = isCombatDmg;
    }

    public ProcCtx(ProcCtx other)
    {
        this.source = other.source;
        this.target = other.target;
        this.type = other.type;
        this.damage = other.damage;
        this.excessDamage = other.excessDamage;
        this.isCombatDmg = other.isCombatDmg;
    }

    public override string ToString()
    {
        return string.Format("[ProcCtx]=> source: '{0}', target: '{1}', type: {2}, damage: {3}, excessDamage: {4}, isCombatDmg: {5}",
            source, target, type, damage, excessDamage, isCombatDmg);
    }
}
