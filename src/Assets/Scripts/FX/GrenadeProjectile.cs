/*
 * Flies from its spawn point toward target over flightTime seconds, lerping there in a straight
 * line while adding a sine arc of height yOffset on the z axis. It then plays a random hit sound,
 * spawns the impact prefab under the target and returns itself to the pool. OnDespawned stops the
 * flight coroutine, so a despawned instance stops flying.
 */
using UnityEngine;
using System.Collections;

public class GrenadeProjectile : MonoBehaviour
{
    public Transform impactPrefab;
    public AudioClip[] hitSounds;

    public Transform target;
	public float yOffset = 50;
	public float flightTime = 2f;

	Coroutine flyCorot;

    void OnSpawned()
	{
		flyCorot = StartCoroutine (FlyToTarget());
    }

    IEnumerator FlyToTarget()
	{
		Vector3 originalPosition = this.transform.position;
		float elapsed = 0f;
		float t = 0f;

		yield return null;

        // The loop stops once t reaches 0.95, so the impact spawns short of the target; with
        // yOffset 50, sin(0.95π) leaves about 7.8 units of arc.
        while(t < 0.95f){
			t = elapsed/flightTime;
			Vector3 newPosition = Vector3.Lerp(originalPosition,target.position,t);
			newPosition.z += yOffset *Mathf.Sin(t*Mathf.PI);
			transform.position =newPosition;

            elapsed += Time.deltaTime;
			yield return null;
		}

        SoundManager.FXSound(hitSounds[Random.Range(0, hitSounds.Length)]);
		PrefabPool.Spawn(impactPrefab, transform.position, Quaternion.identity, target);

		PrefabPool.Despawn(transform);
    }

	void OnDespawned()
	{
		if(flyCorot != null) {
			StopCoroutine(flyCorot);
			flyCorot = null;
		}
	}
}
