/*
 * Re-arranges a lane slot's cards on every container change, placing each later slot 14 units
 * deeper and lower.
 */
using UnityEngine;

public class LaneSlotView : CardContainerView {

	protected override void ContainerChangeHandler (CardContainer container, Card card, ContainerOperation op)
	{
		ArrangeCards();
	}
	
	public override void CardViewArrived (CardView c)
	{
	}
	
	protected override Vector3 PointForSlot(int slot, bool inTrash = false) {
		return new Vector3(0, (cards.Count - slot)/1.5f, slot * 14);
	}
}
