/*
 * Launches one pooled GrenadeProjectile per target from 20 units above the source card, parented
 * to that target, and has each target's view wait on its grenade before the base play runs.
 * Initialize registers the grenade and its impact prefab with the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class GrenadeAbilityEffect : AbilityEffect
{

    public GrenadeProjectile grenade;

    public override void Initialize() {
        
        base.Initialize();

        if(grenade) {
            PrefabPool.RegisterPrefab(grenade.transform,poolSize);

            if(grenade.impactPrefab) {
                PrefabPool.RegisterPrefab(grenade.impactPrefab, poolSize);
            }
        }
    }

    public override void Play(List<Card> targets, Card source)
    {
		Vector3 position = source.transform.position;
		position.y +=20;
		
        foreach(Card target in targets) {
			// target is set after Spawn returns; GrenadeProjectile's flight yields one frame
			// before it first reads target.
			GrenadeProjectile p = PrefabPool.Spawn(grenade.transform,position,target.transform.rotation,target.transform).GetComponent<GrenadeProjectile>();
			p.target = target.view.transform;
			target.view.WaitForAbilityFX(p.transform);
        }
        base.Play(targets, source);
    }
}
