/// <summary>
/// Runs the kill proc only when a troop takes positive damage.
/// </summary>
public class KillOnDamageAbility : KillAbility {
  protected override bool ProcHandler(ProcCtx ctx) {
    if(ctx.damage > 0 && ctx.target.type == CardType.TROOP) return base.ProcHandler(ctx);
    else return false;
  }
}
