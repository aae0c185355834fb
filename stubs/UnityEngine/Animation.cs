// Stand-in for Unity's animation: the legacy Animation with its clips and curves, and the Animator.
// Nothing moves: an animation played ends at once, lasting to the end of that frame (as an Animator's state played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(); }
    }

    public class AnimationClip : Object
    {
        public bool legacy;

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) {}
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public List<AnimationClip> clips = new List<AnimationClip>();
        int playedFrame = -1;

        public bool isPlaying { get { return playedFrame == Time.frameCount; } }

        public void AddClip(AnimationClip clip, string newName) { clips.Add(clip); }
        public void Play() { playedFrame = Time.frameCount; }
        public void Play(string animation) { playedFrame = Time.frameCount; }
        public void Rewind() {}
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
    }

    public class Animator : Behaviour
    {
        int stateHash, playedFrame = -1;

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name) hash = hash * 31 + c;
            return hash;
        }

        public void Play(int stateNameHash)
        {
            stateHash = stateNameHash;
            playedFrame = Time.frameCount;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { shortNameHash = playedFrame == Time.frameCount ? stateHash : 0 };
        }
    }
}
