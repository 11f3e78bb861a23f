// Stand-in for Unity's AudioSource and AudioClip (UnityEngine): no sound is made; playback state and time are simulated.
namespace UnityEngine
{
    // Missing audio: `new AudioClip("Name", lengthSeconds)` makes a silent placeholder clip (length 0 = plays until stopped).
    public class AudioClip : Object
    {
        private readonly float len;
        /// <summary>
        /// Unity's AudioClip has no public constructor; clips come from assets or AudioClip.Create.
        /// </summary>
        public AudioClip(string name, float length = 0f) { this.name = name; len = length; }
        public float length { get { return len; } }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float time;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        public bool isPlaying { get { return playing && !paused; } }

        public void Play() { playing = clip != null; paused = false; time = 0f; }
        public void Stop() { playing = false; paused = false; time = 0f; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }

        // Audio runs on real (unscaled) time at the source's pitch; a clip with a length ends unless it loops.
        private void Update()
        {
            if (!playing || paused) return;
            time += Time.unscaledDeltaTime * Mathf.Abs(pitch);
            if (clip == null || clip.length <= 0f || time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }

        private void OnDisable() { Stop(); }
    }
}
