/// <summary>
/// Revives its own card with ressurectionHP health left, so hp 5 gets damage 4. With shiftBack set,
/// it removes the card from its container and adds it back.
/// </summary>
public class RessurectionAbility : TriggeredAbility {
  public bool shiftBack;
  public int ressurectionHP = 1;
  public override void Resolve(Card[] targets, int optionalParameter) {
    Card[] tgts = { card };
    card.Ressurect(true);
    card.damage = card.hp - ressurectionHP;
    if(shiftBack) {
      CardContainer cc = card.container;
      cc.RemoveCard(card);
      cc.AddCard(card);
    }
    base.Resolve(tgts, optionalParameter);
  }
}
