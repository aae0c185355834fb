/*
 * Passes a notification on only when it concerns the troop this item is equipped to.
 */
using UnityEngine;

public class PandoraDmgTrigger : DmgOnTrigger {
	public override void Notify(Notification n, System.Object data) {
		Card receiver = (data as PhotonView).GetComponent<Card>();
		
		if(receiver == (card as ItemCard).equipee) {
			base.Notify(n, data);
		}
		
	}
}
