using UnityEngine;

public class ParticleHitProjectile : MonoBehaviour
{
    public AudioClip[] hitSounds;

    private ParticleSystem ps;

    // Particle hit collisions are instantiated and destroyed for
    // every hit: Free garbage with a preallocated array instead
    private ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];

	// Use this for initialization
	void Start () {

        ps = GetComponent<ParticleSystem>();
    }
	
    void OnParticleCollision(GameObject other) {

        int numCollisionEvents = ps.GetSafeCollisionEventSize();

        // The buffer grows only when more events are pending than it holds, so repeated collisions
        // reuse it.
        if (collisionEvents.Length < numCollisionEvents) {
            collisionEvents = new ParticleCollisionEvent[numCollisionEvents];            
        }

        int num = ps.GetCollisionEvents(other,collisionEvents);
        // At most three hit sounds per callback, however many particles collided.
        for(int i=0; i<num && i<3; i++){     
            SoundManager.FXSound(hitSounds[Random.Range(0, hitSounds.Length)]);
        }
    }
}
