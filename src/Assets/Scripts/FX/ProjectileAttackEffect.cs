/*
 * Extends AttackEffect with bursts of shots. Attack runs the base spawn, fires one burst at once
 * and schedules the remaining bursts on F3DTime; each burst fires one shot and schedules
 * shotsPerBurst-1 more at shotInterval. Each Fire jitters the aim point, turns origin toward it,
 * and spawns whichever of the muzzle flash, ballistic projectile and straight projectile are
 * assigned. In artillery mode each projectile shot pairs one projectile leaving the origin with
 * one dropping onto the target from above. Initialize registers every assigned prefab, including
 * the projectile's impact prefab, at poolSize.
 */
using UnityEngine;

public class ProjectileAttackEffect : AttackEffect
{
	public bool artillery;

    public Transform muzzlePrefab;
    public Transform projectilePrefab;
    public BallisticProjectile ballisticPrefab;

    /// <summary>
    /// The total shots per attack are shotsPerBurst times numberOfBursts; the defaults give 3.
    /// </summary>
    public int shotsPerBurst = 3;
    public int numberOfBursts = 1;

    public float shotInterval = 0.05f;
    public float burstInterval = 0.5f;

    public override void Initialize() {
        
        base.Initialize();

        // Only warns: e.g. poolSize 3 with 3 bursts of 3 shots, or 9 in flight, logs this but
        // keeps the pool at 3.
        if(poolSize < (shotsPerBurst*numberOfBursts)) {
            Debug.LogWarning("PoolSize dangerously low for "+name);
        }

        if(muzzlePrefab) {
            PrefabPool.RegisterPrefab(muzzlePrefab,poolSize);
        }

        if(projectilePrefab) {
            PrefabPool.RegisterPrefab(projectilePrefab,poolSize);
            
            ProjectileEffect effect = projectilePrefab.GetComponent<ProjectileEffect>();
            if(effect) {
                PrefabPool.RegisterPrefab(effect.impactPrefab,poolSize);
            }
        }
        if(ballisticPrefab) {
            PrefabPool.RegisterPrefab(ballisticPrefab.transform,poolSize);
        }
    }

    void Fire()
    {
        // Fire also runs later from timers, when origin or target may already be destroyed;
        // Unity's bool check catches both, and the shot is skipped with a warning.
        if(!origin) {
            Debug.LogWarning("origin is null", this);
            return;
        }

        if(!target) {
            Debug.LogWarning("target is null", this);
            return;
        }

        Vector3 startPosition = origin.position;
        Vector3 targetPosition = target.position;

        // Integer Random.Range excludes the maximum, so the x offset is -10 to 9 and the z offset
        // is -5 to 4.
        targetPosition.x += Random.Range(-10, 10);
        targetPosition.z += Random.Range(-5, 5);

        origin.LookAt(targetPosition);

        // The muzzle flash is parented to origin, so it follows the launcher.
        if(muzzlePrefab) {            
            PrefabPool.Spawn(
                muzzlePrefab,
                startPosition,
                origin.rotation,
                origin
            );
        }

        if(ballisticPrefab) {
            // AngleShot runs on the prefab's component, which supplies only the velocity; it
            // re-aims origin with its own jitter, replacing the LookAt above, and that rotation is
            // also used by the projectile branch below.
            ballisticPrefab.AngleShot(origin,target);
            
            PrefabPool.Spawn(
                ballisticPrefab.transform,
                startPosition,
                origin.rotation,
                target
            );
        }

        if(projectilePrefab) {
            if(!artillery) {
                PrefabPool.Spawn(
                    projectilePrefab,
                    startPosition,
                    origin.rotation,
                    target
                );
            }
            else 
            {         
                // Resets the aim so the outgoing projectile points along the parent's forward
                // instead of at the jittered target.
                origin.localRotation = Quaternion.identity;

                Transform p = PrefabPool.Spawn(
                    projectilePrefab,
                    startPosition,                 
                    Quaternion.LookRotation(origin.forward,origin.up),
                    null
                );
                
                if(!p) {
                    Debug.LogWarning("PrefabPool failed to spawn prefab for "+name);
                    return;
                }

                // Doubles the speed the projectile has after spawning; projectilePrefab needs a
                // Rigidbody for this line.
                p.GetComponent<Rigidbody>().velocity *= 2;

                // The second projectile starts 10 units to the target's right and 150 units up
                // along target.up, pointing down -target.up.
                startPosition = target.position;
                startPosition += target.right * 10;
                startPosition += target.up * 150;

                p = PrefabPool.Spawn(
                    projectilePrefab,
                    startPosition,                 
                    Quaternion.LookRotation(-target.up,target.right),
                    target
                );

                if(!p) {
                    Debug.LogWarning("PrefabPool failed to spawn prefab for "+name);
                    return;
                }

                p.GetComponent<Rigidbody>().velocity *= 2;
            }
            
        }

        // One attack sound per Fire, so a 3-shot burst plays it three times.
        SoundManager.FXSound(attackSound);
    }    

    void Burst()
    {
        Fire();

        // A burst of one shot fires only the immediate shot.
        if(shotsPerBurst > 1) {
			// The remaining shotsPerBurst-1 shots are handed to F3DTime with shotInterval.
			F3DTime.time.AddTimer(shotInterval,shotsPerBurst-1,Fire);
        }
    }

    public override void Attack(Transform origin, Transform targetTransform)
    {
        base.Attack(origin,targetTransform);
        Burst();

        // With the default single burst, no burst timer is scheduled.
        if(numberOfBursts > 1) {
            F3DTime.time.AddTimer(burstInterval,numberOfBursts-1,Burst);
        }
    }    
}
