// Stand-in for Unity's audio (UnityEngine): AudioSource and AudioListener without sound; a one-shot play lasts one frame, a loop until Stop.
using UnityStandIn;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        int plays;

        public void Play()
        {
            isPlaying = true;
            int n = ++plays;
            if (!loop) Hooks.NextFrame(() => { if (n == plays) isPlaying = false; });
        }

        public void Stop()
        {
            plays++;
            isPlaying = false;
        }
    }

    public class AudioListener : Behaviour { }
}
