// Stand-in for Unity's ParticleSystem (UnityEngine): no particles are drawn; it tracks playing and emitted time.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool playing;
        private float emittedFor;

        public bool isPlaying { get { return playing; } }

        // Like Unity, Play/Stop/Clear act on the child systems too.
        public void Play()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true;
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = false;
        }

        public void Clear()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.emittedFor = 0f;
        }

        private void Update()
        {
            if (playing) emittedFor += Time.deltaTime;
        }
    }
}
