/*
 * Adds a trait list and phase gating to Card. During ACQUIRE a card is playable only from the
 * MARKET, when the active division's xenosathem covers its cost or debug mode is on. During
 * DEPLOY, market cards are refused.
 */
using System.Collections.Generic;

public class NortecCard : Card {

    public List<ItemTrait> traits = new List<ItemTrait>();

    public override bool CanPlay {
        get {
            if (!base.CanPlay) {
                return false;
            }
            // can only be played during acquire from headquarters
            if (Game.currentPhase == GamePhase.ACQUIRE) {
                return (container.type == ContainerType.MARKET &&
                    (Division.activeDivision.Xenosathem >= cost || GameController.instance.DEBUG_MODE));
            }
            // can't be played during deploy
            if (Game.currentPhase == GamePhase.DEPLOY) {
                if (container.type == ContainerType.MARKET) {
                    return false;
                }
            }
            return true;
        }
    }
}
