/*
 * Adds a freshly spawned militia card to the owning player's hand; only the master client creates
 * it, as a networked scene object.
 */
using UnityEngine;

public class MilitiaSpawn : TriggeredAbility {
	public override void Resolve (Card[] targets, int optionalParameter) {
		base.Resolve (targets, optionalParameter);
		if(PhotonNetwork.isMasterClient) {
			Vector3 pos = new Vector3(0, 0, 400);
			GameObject go = PhotonNetwork.InstantiateSceneObject(
				Card.PathForID(CardID.MILITIA), pos, Quaternion.identity, 0, null);
			Card militia = go.GetComponent<Card>();
			card.owner.hand.AddCard(militia);
		}
	}
}
