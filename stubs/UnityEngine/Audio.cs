// Stand-in for UnityEngine.AudioSource and AudioClip: nothing is heard, a clip played ends at once
// (isPlaying stays false), the values set are kept.
namespace UnityEngine
{
    public class AudioClip : Object {}

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public bool isPlaying { get { return false; } }

        public void Play() {}
        public void Stop() {}
    }
}
