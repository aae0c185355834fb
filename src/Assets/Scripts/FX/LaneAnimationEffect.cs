/*
 * Spawns animatedFX at the lane of the first target card, parented to that lane, and plays the
 * effect sound. Troop and item cards reach their lane through a LaneSlot container, and any other
 * card type through a HiveContainer. Play does not call base.Play.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaneAnimationEffect : AbilityEffect
{
    public Transform animatedFX;

    public override void Initialize() {

        base.Initialize();
        PrefabPool.RegisterPrefab(animatedFX,poolSize);
    }

    public override void Play(List<Card> targets, Card source)
    {
        // An empty target list logs an error and returns before any sound or spawn.
        if(targets.Count < 1) {
            Debug.LogError("LaneAnimationFX requires at least one target");
            return;
        }

        Card target = targets[0];
        DivisionLane targetLane;

        if(target.type == CardType.TROOP || 
            target.type == CardType.ITEM) {
            targetLane = (target.container as LaneSlot).lane;
        }
        else {
            targetLane = (target.container as HiveContainer).lane;
        }

        SoundManager.FXSound(effectSound);

        PrefabPool.Spawn(animatedFX,targetLane.transform.position,Quaternion.identity,targetLane.transform);
    }
}
