// Stand-in for Unity's ParticleSystem (UnityEngine): no particles are drawn; it tracks playing and emitted time.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool playing;
        private float emittedFor;

        // The Collision module with "Send Collision Messages" on (scene data): each Play bursts particles that spread out,
        // fall, and send OnParticleCollision to the collider they meet and to this system, as Unity does.
        [SerializeField] private bool sendCollisionMessages;
        [SerializeField] private int burstCount = 10;
        [SerializeField] private float startLifetime = 3f;
        private readonly List<Particle> particles = new List<Particle>();

        private class Particle { public Vector2 position, velocity; public float age; }

        public bool isPlaying { get { return playing; } }

        // Like Unity, Play/Stop/Clear act on the child systems too.
        public void Play()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                p.playing = true;
                p.Burst();
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = false;
        }

        public void Clear()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                p.emittedFor = 0f;
                p.particles.Clear();
            }
        }

        private void Burst()
        {
            if (!sendCollisionMessages) return;
            for (int i = 0; i < burstCount; i++)
                particles.Add(new Particle { position = transform.position, velocity = new Vector2(burstCount > 1 ? -1f + 2f * i / (burstCount - 1) : 0f, 1f) });
        }

        private void Update()
        {
            if (playing) emittedFor += Time.deltaTime;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.age += Time.deltaTime;
                p.velocity.y -= 9.81f * Time.deltaTime;
                p.position += p.velocity * Time.deltaTime;
                Collider2D hit = Collider2D.Live().Find(c => !c.isTrigger && c.ClosestPoint(p.position) == p.position);
                if (hit == null && p.age < startLifetime) continue;
                particles.RemoveAt(i);
                if (hit == null) continue;
                hit.gameObject.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
                gameObject.SendMessage("OnParticleCollision", hit.gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
