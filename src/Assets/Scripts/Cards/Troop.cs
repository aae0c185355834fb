/// <summary>
/// Troops are playable, after NortecCard's checks, in DEPLOY, ACQUIRE or WRAP_UP; instant troops
/// can also be played during the REACTION combat step when they are not in a lane. Trash acts only
/// when the troop is dead or force is set; it then resets the type to TROOP and trashes the troop
/// without force.
/// </summary>
public class Troop : NortecCard {

    public override bool CanPlay {
        get {
            if (!base.CanPlay) {
                return false;
            }
            if (instant && Game.currentPhase == GamePhase.COMBAT) {
                if (Game.currentPhase == GamePhase.COMBAT) {
                    //10/10/16 counter_attack ability
                    if (Game.combatPhase != CombatPhase.REACTION)
                    {
                        return false;
                    }

                    if (container.type == ContainerType.LANE) {
                        return false;
                    }
                }
            }
            else if (Game.currentPhase != GamePhase.DEPLOY &&
                Game.currentPhase != GamePhase.ACQUIRE && Game.currentPhase != GamePhase.WRAP_UP) {
                return false;
            }

            return true;
        }
    }

    public override void Trash(CardContainer target, bool force) {

        if (IsDead || force) {
            base.type = CardType.TROOP;
            base.Trash(target, false);
        }
    }
}
