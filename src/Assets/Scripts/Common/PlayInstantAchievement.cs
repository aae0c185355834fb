/*
 * Counts instant item cards the local player plays within one round, taken from either CARD_PLAYED
 * or ABILITY_PLAYED, and forwards to the base achievement once three are reached.
 */
using Photon;

public class PlayInstantAchievement : Achievement
{
    private const int INSTANTS_TO_COMPLETE = 3;

    protected int instantsPlayed;

    protected override void Awake()
    {
        notification = Notification.ABILITY_PLAYED;
        base.Awake();
        
        NotificationCenter.AddListener(this, Notification.ROUND_STARTED);
        NotificationCenter.AddListener(this, Notification.CARD_PLAYED);
    }

    public override void Notify(Notification n, object data)
    {
        //ABILITY_PLAYED passes object[] as the data
        //CARD_PLAYED just the card Photon view

        if (n == Notification.ROUND_STARTED)
        {
            // Resetting here means all three instants must fall in the same round.
            instantsPlayed = 0;
            return;
        }

        Card card = null;
        if (n == Notification.CARD_PLAYED)
        {
            PhotonView photonView = (PhotonView)data;
            card = photonView.GetComponent<Card>();
        }

        if (n == Notification.ABILITY_PLAYED)
        {
            var args = (object[])data;
            card = (args[0] as PhotonView).GetComponent<Card>();
        }

        // The same checks apply to both notifications, and a card with no owner is skipped.
        if (card && card.instant && card.type == CardType.ITEM
            && card.owner && card.owner.controller.IsMe)
        {
            instantsPlayed++;

            // Every instant after the third forwards as well, because the count keeps rising until
            // the next round starts.
            if (instantsPlayed >= INSTANTS_TO_COMPLETE)
            {
                base.Notify(n, data);
            }
        }
    }
}
