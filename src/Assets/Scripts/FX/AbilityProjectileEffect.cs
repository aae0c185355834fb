/*
 * Ability effect that aims the source card's muzzle at the first target, fires its AttackEffect
 * from there, plays the effect sound and then runs the base AbilityEffect play.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityProjectileEffect : AbilityEffect
{
    public AttackEffect attackEffect;

    public override void Initialize() {

        base.Initialize();

        // When no attack effect is assigned, only the base initialization runs and no attack
        // prefab is registered.
        if(!attackEffect) {
            Debug.LogWarning("Missing attackEffect for AbilityProjectileEffect: "+this);
            return;
        }
        attackEffect.Initialize();
    }

    public override void Play(List<Card> targets, Card source)
    {
		Card target = targets[0];
		// fromTheLeft is true when the source's x is at or left of the target's x; the muzzle is
		// then offset toward the target by muzzleTransformXOffset and raised 10 units.
		bool fromTheLeft = source.transform.position.x-target.transform.position.x <= 0;
		source.view.muzzleTransform.position = source.view.transform.position+new Vector3(fromTheLeft ? CardView.muzzleTransformXOffset : -CardView.muzzleTransformXOffset,10,0);

        attackEffect.Attack(source.view.muzzleTransform,target.transform);

        SoundManager.FXSound(effectSound);

        base.Play(targets, source);
    }
}
