using System.Collections.Generic;

/// <summary>
/// Heals the first target and every other occupied nortec slot in the first target's lane.
/// </summary>
public class LaneHealing : Healing {
	public override void Resolve(Card[] targets, int optionalParameter) {
		List<Card> newTargets = new List<Card>();
		//get all the cards in the same lane as target0
		newTargets.Add(targets[0]);
		Card card0 = targets[0];
		var lane = (card0.container as LaneSlot).lane;
		foreach (LaneSlot slot0 in lane.nortecSlots) {
			// Skipping card0 keeps it from being healed twice, and empty slots are ignored.
			if (slot0[0] != card0 && slot0[0] != null) {
				newTargets.Add(slot0[0]);
			}
		}
		
		base.Resolve(newTargets.ToArray(), optionalParameter);
	}
}
