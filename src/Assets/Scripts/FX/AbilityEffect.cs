using UnityEngine;
using System.Collections.Generic;

// The effect an ability shows when it resolves: by itself, its sound
public class AbilityEffect : MonoBehaviour
{
    public AudioClip effectSound;
    public int poolSize = 3;

    // registers the pooled prefabs of the effect
    public virtual void Initialize() {
    }

    public virtual void Play(List<Card> targets, Card source)
    {
        if(effectSound) {
            SoundManager.FXSound(effectSound);
        }
    }

    public void Play(Card target, Card source)
    {
        Play(new List<Card> { target }, source);
    }

    // the base of a lane is its division
    public void PlayOnBase(Card source)
    {
        Play(source.Owner ? source.Owner : source, source);
    }
}
