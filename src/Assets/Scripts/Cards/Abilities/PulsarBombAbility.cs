using UnityEngine;

/// <summary>
/// Pulsar bomb. Can select treat targets from the opponents division.
/// </summary>
public class PulsarBombAbility : DirectDamage {
	public override void Resolve (Card[] targets, int optionalParameter) {
		Card target = targets[0];
		HiveContainer lane = target.container as HiveContainer;
		int index = 0;
		// Skips dead cards without reveal fx from the front. It stops at the first live or
		// revealing card, or at an empty slot.
		for(;lane[index] && (lane[index].IsDead && !lane[index].HasRevealFX); index++);
		if(lane[index]) {
			targets = new Card[]{lane[index]};
			base.Resolve(targets, optionalParameter);
		}
	}
}
