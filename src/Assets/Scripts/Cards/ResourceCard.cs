/*
 * Card that adds its value to its owner's Xenosathem when played, playable only from the hand
 * during the acquire or wrap-up phase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceCard : Card {

	public int value;

	public ResourceCard() {}

	protected override void OnPhotonInstantiate() {
		// Leaves this card's view observing no components after network instantiation.
		photonView.ObservedComponents.Clear();
	}

	public override bool Play() {
		owner.Xenosathem += value;

		return base.Play();
	}

	public override bool CanPlay {
		get {
			if (!base.CanPlay) {
				return false;
			}

			if ((Game.currentPhase != GamePhase.ACQUIRE && Game.currentPhase != GamePhase.WRAP_UP) || container.type != ContainerType.HAND) {
				return false;
			}

			return true;
		}
	}
}
