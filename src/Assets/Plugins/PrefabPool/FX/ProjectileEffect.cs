/*
 * Moves a pooled projectile forward each frame and detects hits by raycasting ahead along its
 * heading. Awake caches components, and OnSpawned resets the hit state and timer so a reused
 * instance starts fresh. Update either scans for a hit and advances the projectile, or, once it
 * has hit, spawns the impact prefab and a random hit sound once and then returns the object to
 * PrefabPool after despawnDelay. One timer serves as the lifetime counter before a hit and as the
 * despawn countdown after it.
 */
using UnityEngine;

public class ProjectileEffect : MonoBehaviour
{
    public Transform impactPrefab;
    public AudioClip[] hitSounds;

	public LayerMask layerMask;

    public float lifeTime = 5.0f;
    public float despawnDelay = 0;
    public float velocity = 300;
    public bool isKinematic = true;

    /// <summary>
    /// Multiplier on the per-frame step that sets the raycast length; with the default 2 the ray
    /// covers two frames of travel, e.g. 300 units/s at 0.02 s per frame gives a 6-unit step and a
    /// 12-unit ray.
    /// </summary>
    public float RaycastAdvance = 2f;

    /// <summary>
    /// On a hit with a despawn delay, these systems are stopped but not cleared, so their live
    /// particles play out; every other child system is also cleared.
    /// </summary>
    public ParticleSystem[] delayedParticles;

    private ParticleSystem[] particles;

	private Transform transform;
    private RaycastHit hitPoint;

    private bool isHit = false;
    private bool isFXSpawned = false;

    private float timer = 0;

    public Rigidbody rigidBody;

    protected virtual void Awake() {

        transform = GetComponent<Transform>();

        particles = GetComponentsInChildren<ParticleSystem>();

        rigidBody = GetComponent<Rigidbody>();
        if(!isKinematic && !rigidBody) {
            Debug.LogError("Non-kinematic projectile without a rigidbody: "+name);
        }
    }

    public virtual void OnSpawned() {
        isHit = false;
        isFXSpawned = false;
        timer = 0;
        // Clears the previous hit so a reused instance cannot read a stale point or rigidbody.
        hitPoint = new RaycastHit();

        if(rigidBody) {
            // Launches any attached rigidbody along the current heading; kinematic movement is
            // done instead by UpdatePosition moving the transform.
            rigidBody.velocity = velocity * transform.forward;
        }       
    }

    public void OnDespawned() {
    }

    /// <summary>
    /// Stops each child system without its children and clears those not listed in
    /// delayedParticles; if either array is empty, nothing is stopped.
    /// </summary>
    void Delay() {
        if (particles.Length > 0 && delayedParticles.Length > 0)
        {
            for(int i = 0; i < particles.Length; i++){
                bool found = false;

                for(int j = 0; j < delayedParticles.Length; j++){
                    if(particles[i] == delayedParticles[j]){
                        found = true;
                        break;
                    }
                }
                particles[i].Stop(false);
                if(!found){
                    particles[i].Clear(false);
                }
            }
        }
    }

    void OnProjectileDestroy()
    {
        // Detaches first because projectiles may be spawned under a target transform, as
        // ProjectileAttackEffect does.
        transform.parent = null;
        PrefabPool.Despawn(transform);
    }

    void ApplyForce(float force){
        if (hitPoint.rigidbody != null)
        {
            hitPoint.rigidbody.AddForceAtPosition(transform.forward * force, hitPoint.point, ForceMode.VelocityChange);
        }
    }

    // Update is called once per frame
    void Update () {
        
        // After a hit the projectile no longer moves, since UpdatePosition runs only in the else
        // branch.
        if (isHit)
        {
            if (!isFXSpawned)
            {
                // The impact is lifted 0.2 units off the surface along the hit normal and is not
                // parented.
                PrefabPool.Spawn(
                    impactPrefab,
                    hitPoint.point + hitPoint.normal * 0.2f,
                    Quaternion.identity,
                    null
                );

                // hitSounds needs at least one clip; the integer Random.Range excludes its upper
                // bound, so the index stays inside the array.
                SoundManager.FXSound(hitSounds[Random.Range(0, hitSounds.Length)]);

                isFXSpawned = true;
            }

            // With despawnDelay 0, the timer is not reset on the hit, so the projectile is
            // despawned in the same Update that spawns the impact.
            if (timer >= despawnDelay)
            {
                OnProjectileDestroy();
            }
        }
        else
        { 
            // The ray starts at the current position, before this frame's move.
            if (Physics.Raycast (transform.position, transform.forward, out hitPoint,Step.magnitude*RaycastAdvance,layerMask)) {
                isHit = true;

                // The timer restarts only when a delay is set; otherwise the accumulated lifetime
                // already satisfies timer >= 0.
                if(despawnDelay > 0)
                {
                    timer = 0;
                    Delay();
                }
            } else if (timer >= lifeTime) {
                OnProjectileDestroy();
            }
            // Also runs on the frame the hit is found, so the projectile takes one more step.
            UpdatePosition();
        }
        timer += Time.deltaTime;
    }

    protected virtual void UpdatePosition(){
        if (isKinematic) {
            transform.position += Step;
        }
    }

    /// <summary>
    /// Per-frame displacement, e.g. velocity 300 and deltaTime 0.02 give 6 units along forward;
    /// subclasses may override it.
    /// </summary>
    protected virtual Vector3 Step{
        get{
            return transform.forward * Time.deltaTime * velocity;
        }
    }
}
