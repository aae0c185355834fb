/*
 * The master client re-adds each target to its own container, settling its slot, before the damage
 * is dealt.
 */
using UnityEngine;

public class ShiftDamageAbility : DirectDamage {
	public override void Resolve (Card[] targets, int optionalParameter) {
		//Shift self before...
		if(PhotonNetwork.isMasterClient) {
			foreach(Card target in targets) {
				target.container.AddCard(target); //sets correct slot
			}
		}
		base.Resolve (targets, optionalParameter);
	}
}
