/*
 * Moves divisions in front of the game camera so an ability's targets can be picked, and also
 * their discard piles unless the ability targets divisions. Close puts everything back. The
 * constructor lays the cards out, subscribes to the browsing view's close event, shows the
 * division overlay and disables the division panel. Close undoes each of these steps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExtensionMethods;

public class StaticViewTargeting {
  private bool isDivision;

  public Ability ability;
  public StaticViewTargeting(Ability ability) {
    this.ability = ability;
    isDivision = ability.targetContainers.Contains(ContainerType.DIVISION);

    ShowCards();
    GameController.instance.browsingView.OnClosed += HandleOnClosed;
    InGameUI.instance.ShowDivisionOverlay(true);
    InGameUI.instance.EnableDivisionPanel(false, .3f);
  }

  void ShowCards() {
    Vector3 scale = new Vector3(1f / 3f, 1f / 3f, 1f / 3f);
    Transform transform = GameController.instance.gameCamera.transform;
    Quaternion targetRotation = Quaternion.Euler(-90, 0, 0);

    List<Division> divisions = new List<Division>();
    // For non-division targeting, only divisions whose trash holds at least one targetable card
    // are shown. If none qualifies, the ability's owner is shown on its own.
    if (!isDivision) {
      foreach (Division division in Game.instance.divisions) {
        foreach (Card c in division.deck.trash) {
          if (ability.CanTarget(c)) {
            divisions.Add(division);
            break;
          }
        }
      }
    } else {
      divisions = Game.instance.divisions;
    }
    if (divisions.Count == 0) {
      divisions.Add(ability.card.owner);
    }
    float limit = divisions.Count - 1;
    float halfLimit = limit * 0.5f;
    for (int count = 0; count < divisions.Count; count++) {
      Division division = divisions[count];
      // Divisions are spread 33.3 units apart around x=0. For example, three divisions give a
      // halfLimit of 1 and x positions of -33.3, 0 and 33.3.
      Vector3 targetPos = new Vector3((count - halfLimit) * 100f * (1f / 3f), isDivision ? 10f : 20f, 95f);
      if (division.view.IsZoomed) {
        division.view.FullZoomOut(false);
      }
      CardView.EndCastingAnimations(division.view);
      GameController.instance.StartCoroutine(Extensions.DoMoveTransform(division.view.containerView, 0.5f, targetPos, targetRotation, transform, scale));

      if (isDivision) {
        continue;
      }
      // Discard
      targetPos.y -= 25f;
      foreach (Card c in division.deck.trash) {
        if (!c || !c.view) {
          continue;
        }
        // Stepping z by 0.1 for each card stacks the discard pile.
        targetPos.z -= 0.1f;
        GameController.instance.StartCoroutine(Extensions.DoMoveTransform(c.view, 0.5f, targetPos, targetRotation, transform, scale));
      }
    }
  }
  void HandleOnClosed(ContainerBrowserView sender) {
    // Only discard-pile layouts are rebuilt when the browsing view closes.
    if (!isDivision) {
      ShowCards();
    }
  }
  public void Close() {
    for (int i = 0; i < GameController.instance.relativeOrderDivisions.Count; i++) {
      Division division = GameController.instance.relativeOrderDivisions[i];
      // Each division returns to the holder at the same index it has in relativeOrderDivisions.
      division.container.view.MoveTransform(0.5f, Vector3.zero, Quaternion.identity, GameController.instance.divisionHolders[i], Vector3.one);
      if (isDivision) {
        continue;
      }
      foreach (Card c in Game.instance.divisions[i].deck.trash) {
        if (c && c.view) {
          c.view.MoveToContainer(false);
        }
      }
    }
    GameController.instance.browsingView.OnClosed -= HandleOnClosed;
    InGameUI.instance.ShowDivisionOverlay(false);
    InGameUI.instance.EnableDivisionPanel(true, .3f);
  }
}
