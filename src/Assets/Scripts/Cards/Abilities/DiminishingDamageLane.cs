/// <summary>
/// Reveals and damages up to initialDamage cards in the first target's container, each taking one
/// less than the card before; with 3, the first three cards take 3, 2 and 1.
/// </summary>
public class DiminishingDamageLane : Ability {
    public int initialDamage = 3;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        this.targets = new System.Collections.Generic.List<Card>();
        try
        {
            Card card = targets[0];
            CardContainer container = card.container;

            int damage = this.initialDamage;

            // Null entries are skipped and do not use up a slot.
            for(int i = 0; damage > 0 && i < container.Count; ++i) {
                if (container[i])
                {
                    this.targets.Add(container[i]);
                    --damage;
                }
            }

            // damage is reset because the selection loop counted it down while picking targets.
            damage = this.initialDamage;
            
            if (PhotonNetwork.isMasterClient)
                foreach (Card c in this.targets) {
                    c.StartCoroutine(c.Reveal(true, true));
                }

            if (PhotonNetwork.isMasterClient)
                foreach (Card c in this.targets) {
                    c.TakeDamage(this.card, damage, true, false);
                    --damage;
                }
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        base.Resolve(this.targets.ToArray(), optionalParameter);
    }
}
