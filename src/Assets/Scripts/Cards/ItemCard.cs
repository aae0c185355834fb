/*
 * Item cards add equip state and phase rules on top of NortecCard. CanPlay requires the base
 * checks, then allows play during deploy, and for instant items during certain combat steps. Trash
 * and Burn both unequip the item from its equipee before running the base behaviour. The trait
 * properties read the inherited traits list.
 */
using UnityEngine;

public class ItemCard : NortecCard {

    [Header("ItemCard")]
    public bool answersReveal; // when is this playable ability
    public bool isDeployable; // when is this playable ability
	/// <summary>
	/// The card this item is attached to; null when unattached.
	/// </summary>
	public Card equipee;

    public override bool CanPlay {
        get {
            if (!base.CanPlay) {
                return false;
            }
            if (Game.currentPhase == GamePhase.GAME_OVER) {
                return false;
            }
            if (Game.currentPhase == GamePhase.DEPLOY) {
				//11/13/16 support attachment not equipment
				if (equipee)
                {
                    // During deploy, an item already on an equipee is refused if it is a graft or
                    // psychogenic.
                    if (traits.Contains(ItemTrait.GRAFT) || traits.Contains(ItemTrait.PSYCHOGENIC))
                    {
                        //cannot be attached
                        return false;
                    }
                }
                // Otherwise a deploy play needs equipment, deployable, or a playable active
                // ability.
                return (IsEquipment || isDeployable || (activeAbility && activeAbility.CanBePlayed));
            }
            if (Game.currentPhase == GamePhase.COMBAT) {

                // Combat play requires an instant item in the hand or a lane, during REVEAL,
                // REACTION or COMBAT_START. REVEAL additionally needs answersReveal.
                if (!instant) {
                    return false;
                }

                if (container.type != ContainerType.HAND && container.type != ContainerType.LANE) {
                    return false;
                }
                
                if (Game.combatPhase != CombatPhase.REVEAL && Game.combatPhase != CombatPhase.REACTION && Game.combatPhase != CombatPhase.COMBAT_START) {
                    return false;
                }
                
                if (!answersReveal && Game.combatPhase == CombatPhase.REVEAL) {
                    return false;
                }
                
                // A missing or unplayable ability refuses play only if the item is neither
                // equipment nor deployable.
                if (!activeAbility || !activeAbility.CanBePlayed) {
                    if (!IsEquipment && !isDeployable) {
                        return false;
                    }
                }

                // Equipment already in a lane can't be played during combat.
                if (IsEquipment && container.type == ContainerType.LANE) {
                    return false;
                }
            }
            // Any other phase allows play once the base checks pass.
            return true;
        }
    }

    public override void Trash(CardContainer target = null, bool force = false) {
        if (equipee)
        {
            Debug.Log(this + " unequipping from " + equipee);
            equipee.Unequip(this);
        }
        base.Trash(target);
    }

    // replacement for burn that will unregister effects
    // only used for xenosathem
    public override void Burn() {
        // unequip item
        if (equipee){
            equipee.Unequip(this);
        }
        base.Burn();
    }

    public bool IsEquipment {
        get {
            return this.traits.Contains(ItemTrait.EQUIPMENT);
        }
    }

    public bool IsWeapon {
        get {
            return this.traits.Contains(ItemTrait.WEAPON);
        }
    }

    public bool IsArmor {
        get {
            return this.traits.Contains(ItemTrait.ARMOR);
        }
    }

    public bool IsGraft {
        get {
            return this.traits.Contains(ItemTrait.GRAFT);
        }
    }

    public bool IsPsychogenic {
        get {
            return this.traits.Contains(ItemTrait.PSYCHOGENIC);
        }
    }
}
