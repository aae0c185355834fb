/*
 * On the master client only, sets damage equal to hp for the first target and for the troop that
 * NextTroop(null, false) returns in that target's lane. Errors are logged, and resolve still runs
 * with what was collected.
 */
using UnityEngine;

public class DoomsdayVoidMineAbility : Ability 
{
    public override void Resolve(Card[] targets, int optionalParameter)
    {
        try
        {
            HiveContainer parentContainer = targets[0].container as HiveContainer;
            DivisionLane lane = parentContainer.lane;

            Card nextTroop = lane.NextTroop(null, false);

            this.targets.Clear();
            this.targets.Add(targets[0]);
            if (nextTroop)
                this.targets.Add(nextTroop);

            if (PhotonNetwork.isMasterClient)
                foreach(Card card in this.targets)
                    card.damage = card.hp;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        base.Resolve(this.targets.ToArray(), optionalParameter);
    }
}
