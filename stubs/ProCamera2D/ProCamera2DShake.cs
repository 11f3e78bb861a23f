// Stand-in for ProCamera2D's shake extension (Com.LuisPedroFonseca.ProCamera2D).
using System;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DShake : MonoBehaviour
    {
        // Shake presets, by index: strength (world units) and duration (seconds).
        private static readonly float[] presetStrength = { 0.05f, 0.1f, 0.2f, 0.35f };
        private static readonly float[] presetDuration = { 0.3f, 0.5f, 0.8f, 1.2f };

        private float strength, duration, elapsed;
        internal Vector3 applied;

        /// <summary>
        /// The four presets are fixed in code, unlike ProCamera2D, where shake presets are set up
        /// on the component.
        /// </summary>
        public void Shake(int presetIndex)
        {
            if (presetIndex < 0 || presetIndex >= presetStrength.Length)
            {
                Debug.LogWarning("ProCamera2DShake: no shake preset " + presetIndex);
                return;
            }
            strength = presetStrength[presetIndex];
            duration = presetDuration[presetIndex];
            elapsed = 0f;
        }

        private void LateUpdate()
        {
            Vector3 next = Vector3.zero;
            if (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float k = Math.Max(0f, 1f - elapsed / duration) * strength;
                next = new Vector3((float)Math.Sin(elapsed * 53f) * k, (float)Math.Cos(elapsed * 41f) * k, 0f);
            }
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + next.x - applied.x, p.y + next.y - applied.y, p.z);
            applied = next;
        }
    }
}
