/*
 * Lets an item card add another item to its equipee's equipment. It can be played only when the
 * equipee holds no item with any listed trait. Targets must be item cards that carry a listed
 * trait the equipee can equip, and they must have the same owner when mustBeOwner is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InstantEquipItemAbility : Ability {
  private ItemCard me;
  public List<ItemTrait> traits = new List<ItemTrait>();
  public bool mustBeOwner = true;

  private void Start() {
    me = card as ItemCard;
    if(!me) {
      Debug.LogError("This ability should be used only on ItemCards");
    }
  }

  public override bool CanBePlayed {
    get {
      if(!me) return false;
      if(!me.equipee) return false;
      // Any equipped item that shares a listed trait blocks play.
      foreach(ItemCard ic in me.equipee.equipment) {
        foreach(ItemTrait it in traits) {
          if(ic.traits.Contains(it)) return false;
        }
      }
      return base.CanBePlayed;
    }
  }

  public override bool CanTarget(Card card) {
    if(!base.CanTarget(card)) return false;
    if(mustBeOwner && card.Owner != this.card.Owner) return false;
    ItemCard ic = card as ItemCard;
    if(!ic) {
      return false;
    }
    bool hasTrait = false;
    foreach(ItemTrait it in traits) {
      if(ic.traits.Contains(it)) {
        hasTrait = true;
        break;
      }
    }
    return (hasTrait && me.equipee.CanEquip(ic));
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    if(PhotonNetwork.isMasterClient) {
      // Only the master client moves the chosen item into this card's container.
      card.container.AddCard(targets[0]);
    }
    base.Resolve(targets, optionalParameter);
  }
}
