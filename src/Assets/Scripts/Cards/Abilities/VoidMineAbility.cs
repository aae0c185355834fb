/*
 * Mine item that watches the card sharing its lane slot. When that card takes damage from anything
 * but a void mine, the mine damages the attacker, every troop and deployable non-mine item in the
 * slot, and itself. Slot change events on every lane keep listenedCard on the slot's first card as
 * cards enter and leave. The damage hook unsubscribes itself before resolving.
 */
using UnityEngine;
using System.Collections.Generic;

public class VoidMineAbility : TriggeredAbility {
  public int damage = 4;
  /// <summary>
  /// Cards hit by the last detonation; they are also passed to the base resolution.
  /// </summary>
  private List<Card> newTargets;
  /// <summary>
  /// Card whose OnTakeDamage is hooked, or null.
  /// </summary>
  private Card listenedCard;

  void Awake() {
    // Hooks every nortec slot of each lane found at Awake; the handler filters for the mine's own
    // container.
    DivisionLane[] lanes = FindObjectsOfType<DivisionLane>();
    foreach (DivisionLane l in lanes) {
      foreach (LaneSlot slot in l.nortecSlots) {
        slot.OnChange += ContainerChangeHandler;
      }
    }
  }

  protected void ContainerChangeHandler (CardContainer container, Card c, ContainerOperation op) {
    if (!c || !container) { return; }
    if (op == ContainerOperation.ADDED) {
      // Any addition to the mine's slot re-hooks to the slot's first card, dropping the previous
      // hook first.
      if (container == this.card.container) {
        if (listenedCard) {
          listenedCard.OnTakeDamage -= OnTakeDamage;
        }
        listenedCard = container.cards[0];
        listenedCard.OnTakeDamage += OnTakeDamage;
      }
    } else if (op == ContainerOperation.REMOVED) {
      if (c == listenedCard || c == this.card) {
        if (listenedCard) {
          listenedCard.OnTakeDamage -= OnTakeDamage;
          // If the watched card leaves while the mine stays and the slot is not empty, the watch
          // moves to the new first card; if the mine itself leaves, watching stops.
          if (c == listenedCard && c != this.card && container.Count > 0) {
            listenedCard = container.cards[0];
            listenedCard.OnTakeDamage += OnTakeDamage;
          } else {
            listenedCard = null;
          }
        } else { Debug.LogError(this + " isnt listening for OnTakeDamage", this); }
      }
    }
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    if (Exhausted) { return; }
    if (PhotonNetwork.isMasterClient) {
      foreach (Card c in targets) {
        c.TakeDamage(card, damage, true, false);
      }
    }
    // The base receives newTargets as built by the last OnTakeDamage.
    base.Resolve(newTargets.ToArray(), optionalParameter);
  }

  bool OnTakeDamage(ProcCtx ctx) {
    // Damage dealt by a void mine doesn't set this one off.
    if (ctx.source && ctx.source.id == CardID.VOID_MINE) {
      return false;
    }
    if (listenedCard) {
      listenedCard.OnTakeDamage -= OnTakeDamage;
    }
    newTargets = new List<Card>();
    if (ctx.source) {
      newTargets.Add(ctx.source);
    }
    CardContainer container = card.container;
    // If the mine has already left its lane, its previous container is scanned instead.
    if (container.type != ContainerType.LANE) {
      container = card.previousContainer;
    }
    foreach (Card c in container) {
      if (c.type == CardType.TROOP) {
        newTargets.Add(c);
      } else if (c.type == CardType.ITEM) {
        ItemCard i = c as ItemCard;
        if (i.id != CardID.VOID_MINE && i.isDeployable) {
          newTargets.Add(i);
        }
      }
    }
    // The mine adds itself so it also takes the blast.
    if (!newTargets.Contains(card)) {
      newTargets.Add(card);
    }
    Resolve(newTargets.ToArray(), 0);
    return true;
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    foreach (DivisionLane l in FindObjectsOfType<DivisionLane>()) {
      foreach (LaneSlot slot in l.nortecSlots) {
        slot.OnChange -= ContainerChangeHandler;
      }
    }
    if (listenedCard) {
      listenedCard.OnTakeDamage -= OnTakeDamage;
    }
  }
}
