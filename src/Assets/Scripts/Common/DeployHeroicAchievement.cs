/*
 * Passes CARD_PLAYED to the base achievement only when the played card, read from the PhotonView
 * data, is a hero troop owned by the local player.
 */
using Photon;
using UnityEngine;

public class DeployHeroicAchievement : Achievement
{
    protected override void Awake()
    {
        notification = Notification.CARD_PLAYED;
        base.Awake();
    }

    public override void Notify(Notification n, object data)
    {
        PhotonView photonView = (PhotonView)data;
        Card card = photonView.GetComponent<Card>();
        if (card.id.IsHeroTroop() && card.owner && card.owner.controller.IsMe)
        {
            base.Notify(n, data);
        }
    }
}
