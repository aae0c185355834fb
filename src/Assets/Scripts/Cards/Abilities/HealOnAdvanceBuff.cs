/*
 * While at least one card is buffed, listens for advances and heals each buffed card that
 * advances, playing this ability's effect on it.
 */
using UnityEngine;

public class HealOnAdvanceBuff : BuffAbility 
{
    public int healing = 1;

    protected override void  Buff(Card c)
    {
 	    base.Buff(c);
        NotificationCenter.AddListener(this, Notification.CARD_ADVANCED);
    }

    protected override void  RemoveBuff(Card c)
    {
        base.RemoveBuff(c);
        // The listener stays registered until the last buffed card loses the buff.
        if(buffedCards.Count == 0)
            NotificationCenter.RemoveListener(this, Notification.CARD_ADVANCED);
    }

    public override void Notify(Notification n, object data)
    {
 	    base.Notify(n, data);
        if(n == Notification.CARD_ADVANCED) {
            Card c = ((PhotonView)data).GetComponent<Card>();
            if(buffedCards.Contains(c)) {
                // Healing happens on the master client, but the effect plays on every client.
                if (PhotonNetwork.isMasterClient)
                    c.Heal(healing, card);
                this.targets = new System.Collections.Generic.List<Card>();
                this.targets.Add(c);
                card.PlayAbilityEffect(this);
            }
        }
    }
}
