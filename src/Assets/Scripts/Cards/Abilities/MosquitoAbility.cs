/// <summary>
/// Buffs the first target only while its own card is not dead.
/// </summary>
public class MosquitoAbility : BuffAbility {

  public override void Resolve(Card[] targets, int optionalParameter) {
    if(!card.IsDead) base.Resolve(new Card[] { targets[0] }, optionalParameter);
  }

}
