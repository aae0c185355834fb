/*
 * Item ability that raises its equipped troop's power by powerBuff while that troop carries any
 * weapon. It listens to changes in its own container and rechecks on each add or remove, then
 * applies or removes the buff. The buffed field records which troop holds the bonus, so Apply and
 * Remove neither stack nor subtract twice. Removing the item itself strips the buff and stops
 * listening.
 */
using System.Collections.Generic;
using UnityEngine;

public class TemplarBuff : TriggeredAbility {
  /// <summary>
  /// Troop currently holding the power bonus, or null.
  /// </summary>
  private Card buffed;
  protected ItemCard templar;

  public int powerBuff = 1;

  public override void Resolve(Card[] targets, int optionalParameter) {
    // A previous buff is undone first so the bonus is not applied twice.
    if (buffed) {
      Debug.LogWarning(buffed + " is already buffed");
      Remove();
    }
    card.container.OnChange += ContainerChangeHandler;
    if (!templar) {
      templar = card as ItemCard;
    }

    // The base resolution gets an empty target list, because the power change is made directly.
    this.targets = new List<Card>();
    if (ShouldApply()) {
      Apply();
    }
    
    base.Resolve(this.targets.ToArray(), optionalParameter);
  }

  protected virtual void ContainerChangeHandler(CardContainer container, Card card, ContainerOperation op) {
    if (op == ContainerOperation.REMOVED) {
      if (card == this.card) {
        this.Remove();
        container.OnChange -= ContainerChangeHandler;
        return;
      } else if (ShouldApply()) {
        Apply();
      } else {
        Remove();
      }
    }
    if (op == ContainerOperation.ADDED) {
      if (card == this.card) {
        Debug.LogWarning("Weird behaviour for TemplarBuff");
      } else if (ShouldApply()) {
        Apply();
      } else {
        Remove();
      }
    }
  }

  protected bool ShouldApply() {
    if (!templar.equipee) {
      return false;
    }
    // Any weapon among the equipped troop's items enables the buff.
    foreach (ItemCard item in templar.equipee.equipment) {
      if (item.IsWeapon) {
        return true;
      }
    }
    return false;
  }

  protected virtual void Apply() {
    if (buffed) { return; }
    if (!templar.equipee) { return; }
    Card newBuffed = templar.equipee;
    newBuffed.power += powerBuff;
    buffed = newBuffed;
  }

  protected virtual void Remove() {
    if (!buffed) { return; }
    // Subtracts from the troop that received the bonus, even if the item now has another equipee.
    buffed.power -= powerBuff;
    buffed = null;
  }
}
