/*
 * Direct damage that hits the first target plus the next troop on that target's lane.
 */
using ExtensionMethods;
using UnityEngine;

public class DamageFirstTroopAndEnemy : DirectDamage {

    public override void Resolve(Card[] targets, int optionalParameter)
    {
        try
        {
            // Replaces the stored list, so this.targets must already be non-null.
            this.targets.Clear();
            this.targets.Add(targets[0]);
            var hive = targets[0].container as HiveContainer;
            // The lane comes from the first target's HiveContainer.
            var nextTroop = hive.lane.NextTroop();
            if (nextTroop)
            {
                this.targets.Add(nextTroop);
            }
            base.Resolve(this.targets.ToArray(), optionalParameter);
        }
        catch(System.Exception e)
        {
            // Any failure, such as a first target not in a HiveContainer, is logged, and no damage
            // is dealt.
            Debug.LogException(e);
        }
    }
}
