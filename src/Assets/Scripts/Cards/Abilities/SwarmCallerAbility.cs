/*
 * Adds the top two cards of the third hive deck to its container and trashes itself. This happens
 * after an overrun that damaged the base, or after a combat where nortec attacked while the card
 * lived.
 */
using UnityEngine;
public class SwarmCallerAbility : TriggeredAbility {
  private bool overrun;

  protected override void Start() {
    base.Start();
    card.OnOverrun += ProcHandler;
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    if (overrun || (card.lastCombat != null && card.lastCombat.nortecAttacks && card.IsAlive)) {
      CardIDContainer cc = Game.hiveDecks[2];
      card.container.AddCard(cc.GetTopCard());
      card.container.AddCard(cc.GetTopCard());
      base.Resolve(targets, optionalParameter);
      card.Trash(null, false);
    }
  }

  protected override bool ProcHandler(ProcCtx ctx) {
    if(ctx.type == ProcType.ON_BASE_DAMAGE) { overrun = true; }
    return base.ProcHandler(ctx);
  }

}
