/*
 * Lays out a hand as a centred row of cards, narrowing the gap and shrinking the cards as the hand
 * grows. On each container change, added cards are re-enabled and made interactable. Spacing and
 * the start point are then recomputed, and the cards are arranged using PointForSlot and
 * ScaleForCard.
 */
using UnityEngine;

public class HandView : CardContainerView {
  private int previousCardCount;
  private float actualSpacing;
  private float startPoint;

  public float defaultSpacing = 25;
  public float maxSize = 90f;
  public float maxLargeSize = 120f;
  public float largeDefaultSpacing = 40;
  
  protected override void Awake() {
    float aspectRatio = (float)Screen.width / (float)Screen.height;
    if(aspectRatio > 1.35f) {
      maxSize = maxLargeSize;
      defaultSpacing = largeDefaultSpacing;
    }
    base.Awake();
  }
  protected override void ContainerChangeHandler(CardContainer container, Card card, ContainerOperation op) {
    if(op == ContainerOperation.ADDED) {
      card.view.Enabled = true;
      card.view.interactable = true;
    }
    RecalculateParams();
    ArrangeCards();
  }
  public override void CardViewArrived(CardView c) {

  }

  private void RecalculateParams() {
    if(previousCardCount != cards.Count) {
      previousCardCount = cards.Count;
      actualSpacing = maxSize / cards.Count;
      if(actualSpacing > defaultSpacing) {
        actualSpacing = defaultSpacing;
      }
      float numOffset = 0f;
      int val = 1;
      if(cards.Count % 2 == 0) {
        numOffset = actualSpacing / 2f;
        val = 0;
      }
      int halfCeil = Mathf.CeilToInt(cards.Count / 2f);
      // This centres the row. With 4 cards at spacing 22.5, the start is 11.25-22.5*2=-33.75, so
      // the slots sit at -33.75, -11.25, 11.25 and 33.75. With 3 cards the spacing is capped at
      // 25, giving slots at -25, 0 and 25.
      startPoint = numOffset - (actualSpacing * (halfCeil - val));
    }
  }
  private float getScaleFactor {
    get {
      // This uses float division. A hand of 3 or fewer cards gives 0, a hand of 10 or more gives
      // 1, and 6 cards give about 0.43.
      return Mathf.Clamp01((cards.Count-3) / 7f);
    }
  }
  protected override Vector3 PointForSlot(int slot, bool inTrash = false) {
    float defaultHeight = 12f;
    return new Vector3(startPoint + (actualSpacing * slot), slot * 0.1f, slot * 0.03f + defaultHeight + (getScaleFactor * 7f));
  }

  public override Vector3 ScaleForCard(Card c) {
    Vector3 defaultScale = new Vector3(0.7f, 0.7f, 0.7f);
    Vector3 scaleLimit = new Vector3(0.5f, 0.5f, 0.5f);
    return Vector3.Lerp(defaultScale, scaleLimit, getScaleFactor);
  }
}
