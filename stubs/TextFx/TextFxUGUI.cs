// Stand-in for TextFx's UGUI text animation component and its animation manager (TextFx).
using UnityEngine;

namespace TextFx
{
    public class TextFxAnimationManager
    {
        /// <summary>
        /// Playing only runs this timer; no letters are animated, unlike TextFx.
        /// </summary>
        private const float Duration = 1.5f;
        private float elapsed;
        private bool playing;

        public void PlayAnimation() { elapsed = 0f; playing = true; }

        public void ResetAnimation() { elapsed = 0f; playing = false; }

        internal void Advance(float dt)
        {
            if (!playing) return;
            elapsed += dt;
            if (elapsed >= Duration) { elapsed = Duration; playing = false; }
        }
    }

    public class TextFxUGUI : MonoBehaviour
    {
        public TextFxAnimationManager AnimationManager { get; } = new TextFxAnimationManager();

        private void Update() { AnimationManager.Advance(Time.deltaTime); }
    }
}
