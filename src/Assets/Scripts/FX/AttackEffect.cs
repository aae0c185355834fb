/*
 * Base attack effect: Initialize registers attackPrefab with PrefabPool at poolSize, and Attack
 * stores origin and target for subclasses, turns origin toward the target, then spawns
 * attackPrefab 10 units above the target, parented to it, with the attack sound.
 */
using UnityEngine;

public class AttackEffect : MonoBehaviour
{
    public AudioClip attackSound;
    public Transform attackPrefab;

    protected Transform origin;
    protected Transform target;

    public int poolSize = 3;

    public virtual void Initialize() {

        if(attackPrefab) {
            PrefabPool.RegisterPrefab(attackPrefab, poolSize);
        }
    }
    public virtual void Attack(Transform origin, Transform targetTransform)
    {
        this.origin = origin;
        this.target = targetTransform;

        origin.LookAt(targetTransform);

        if (attackPrefab) {
			Vector3 pos = target.position;
			pos.y += 10;
            PrefabPool.Spawn(
				attackPrefab,
				pos,
                origin.rotation,
                target
            );

            SoundManager.FXSound(attackSound);
        }
    }
}
