/*
 * On the master, each target's damage is set to its hp and the target is trashed. baseDamage is
 * then dealt once per resolution, however many targets there are.
 */
using UnityEngine;

using ExtensionMethods;

public class CommandKill : Ability
{
    public int baseDamage = 4;

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Kill and deal damage.
            foreach (var t in targets)
            {
                t.damage = t.hp;
                t.Trash();
            }
            Game.DealBaseDamage(baseDamage);
        }
        base.Resolve(targets, optionalParameter);
    }
}
