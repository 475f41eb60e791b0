// Stand-in for the Unity engine (UnityEngine): audio clips, sources and the listener. Nothing is heard;
// a playing source keeps playing for its clip's length in real time, or for ever when it loops.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        // A silent clip of the given length.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float pan;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        bool playing;
        double playEnd;

        public bool isPlaying { get { return playing && (loop || Time.realT < playEnd); } }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay)
        {
            playing = true;
            playEnd = Time.realT + delay + (clip != null ? clip.length : 0f);
        }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        // Plays the clip from a new object that is destroyed when the clip ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; }
    }
}
