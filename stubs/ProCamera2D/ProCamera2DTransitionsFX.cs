// Stand-in for ProCamera2D's screen transitions extension (Com.LuisPedroFonseca.ProCamera2D).
using System.Collections;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DTransitionsFX : MonoBehaviour
    {
        private static ProCamera2DTransitionsFX instance;

        public static ProCamera2DTransitionsFX Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<ProCamera2DTransitionsFX>();
                return instance;
            }
        }

        public float DurationEnter = 0.5f;

        // How much of the screen the transition covers: 1 hidden, 0 clear.
        private float cover;
        private Coroutine running;

        /// <summary>
        /// Only the cover value changes here and nothing is drawn, unlike ProCamera2D, which
        /// renders the transition over the camera view.
        /// </summary>
        public void TransitionEnter() { Run(1f, 0f, DurationEnter); }

        public void TransitionExit() { Run(cover, 1f, DurationEnter); }

        private void Run(float from, float to, float duration)
        {
            if (running != null) StopCoroutine(running);
            running = StartCoroutine(Step(from, to, duration));
        }

        private IEnumerator Step(float from, float to, float duration)
        {
            float t = 0f;
            cover = from;
            while (t < duration)
            {
                yield return null;
                t += Time.deltaTime;
                cover = from + (to - from) * (t < duration ? t / duration : 1f);
            }
            cover = to;
            running = null;
        }
    }
}
