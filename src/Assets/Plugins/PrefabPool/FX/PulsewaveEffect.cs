/*
 * Plays a growing, fading ring. From each spawn, the mesh scale grows from zero toward scaleSize
 * over scaleTime, while after fadeOutDelay seconds the material's _TintColor fades from its
 * starting color to clear over fadeOutTime. Awake records the starting tint so every reuse
 * restores it, and DebugLoop restarts the effect from Start and after each run ends.
 */
using UnityEngine;
using System.Collections;

public class PulsewaveEffect : MonoBehaviour
{
	public bool DebugLoop;

    public float fadeOutDelay = 1.0f;
    public float fadeOutTime = 1.0f;
    public float scaleTime = 1.0f;

    public Vector3 scaleSize = Vector3.one;

    Transform transform;
    MeshRenderer meshRenderer;

    private Color defaultColor;
    private Color color;

    private int tintColorRef;

    // Use this for initialization
    void Awake() {
        transform = GetComponent<Transform>();
        meshRenderer = GetComponent<MeshRenderer>();

        tintColorRef = Shader.PropertyToID("_TintColor");
        defaultColor = meshRenderer.material.GetColor(tintColorRef);
    }

	void Start() {

		if (DebugLoop) {
			OnSpawned ();
		}
	}

    void OnSpawned() {
        transform.localScale = Vector3.zero;
        meshRenderer.material.SetColor(tintColorRef, defaultColor);
        color = defaultColor;
        StartCoroutine(PulseWave());
    }

    IEnumerator PulseWave() {
        float accTime = 0;
        float t = 0;

        transform.localScale = Vector3.zero;

        float fadeTime = 0;
        float fadeT = 0;

        while(true) {
            // t is taken before accTime grows, so the first frame shows scale zero; Lerp clamps t
            // at 1, so the scale holds at scaleSize after scaleTime.
            t = accTime / scaleTime;
            accTime += Time.deltaTime;
            transform.localScale = Vector3.Lerp(Vector3.zero,scaleSize,t);

            if(accTime > fadeOutDelay) {
                fadeT = fadeTime/fadeOutTime;
                fadeTime += Time.deltaTime;

                color = Color.Lerp(defaultColor,Color.clear,fadeT);

                meshRenderer.material.SetColor(tintColorRef,color);
            }

            // The run ends only when the fade completes, e.g. delay 1 and fade 1 give roughly two
            // seconds.
            if(fadeTime >= fadeOutTime) {
                break;
            }

            yield return null;
        }

		if (DebugLoop) {
			OnSpawned ();
		}
    }
}
