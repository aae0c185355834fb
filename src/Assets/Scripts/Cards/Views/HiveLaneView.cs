/*
 * Lays out a hive lane's cards in a straight row, with each slot 57 units further along negative
 * x, and rearranges them after every container change.
 */
using UnityEngine;

public class HiveLaneView : CardContainerView {
  const float cardSpacing = -57f;

  protected override void ContainerChangeHandler(CardContainer container, Card card, ContainerOperation op) {
    base.ContainerChangeHandler(container, card, op);
    ArrangeCards();
  }
  public override void CardViewArrived(CardView c) {

  }

  protected override Vector3 PointForSlot(int slot, bool inTrash) {
    return new Vector3(slot * cardSpacing, 2f, 0f);
  }
}
