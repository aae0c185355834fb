/*
 * Forwards CARD_PLAYED to the base achievement when the local player plays equipment onto a card
 * that then holds three or more pieces, or plays a troop already carrying three or more.
 */
using Photon;

public class EquipAchievement : Achievement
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
        // Cards with no owner, or an owner without a controller, are dropped before IsMe is read.
        if (!card.owner || !card.owner.controller)
        {
            return;
        }

        if (card.owner.controller.IsMe)
        {
            if (card.type == CardType.ITEM)
            {
                var item = card as ItemCard;
                if (item.IsEquipment && item.equipee && item.equipee.equipment.Count >= 3)
                {
                    base.Notify(n, data);
                }
            }

            if (card.type == CardType.TROOP)
            {
                var troop = card as Troop;
                if (troop.equipment.Count >= 3)
                {
                    base.Notify(n, data);
                }
            }
        }
    }
}
