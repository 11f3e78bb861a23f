// Stand-in for Febucci Text Animator's animator and typewriter components (Febucci.UI, Febucci.UI.Core).
using UnityEngine;
using TMPro;

namespace Febucci.UI.Core
{
    public class TimeData
    {
        public float deltaTime { get { return Time.deltaTime; } }
    }

    // The animator of a TMP_Text on the same GameObject: knows how many of its letters are shown.
    public class TAnimCore : MonoBehaviour
    {
        public TimeData time { get; } = new TimeData();

        private string knownText;
        internal float visibleLetters;

        internal string CurrentText()
        {
            TMP_Text tmp = GetComponent<TMP_Text>();
            string s = tmp != null ? tmp.text : "";
            if (s != knownText)
            {
                knownText = s;
                TypewriterCore typewriter = GetComponent<TypewriterCore>();
                visibleLetters = typewriter != null && typewriter.isActiveAndEnabled ? 0f : s.Length;
            }
            return s;
        }

        public bool allLettersShown { get { return visibleLetters >= CurrentText().Length; } }
    }

    // Shows the animator's letters one by one.
    public class TypewriterCore : MonoBehaviour
    {
        /// <summary>
        /// Every letter takes a fixed 0.03 s in this stub, so 100 letters take about 3 s, whereas
        /// Text Animator's own typewriter reads its waits from its settings.
        /// </summary>
        private const float SecondsPerLetter = 0.03f;
        private TAnimCore textAnimator;

        public TAnimCore TextAnimator
        {
            get
            {
                if (textAnimator == null) textAnimator = GetComponent<TAnimCore>();
                return textAnimator;
            }
        }

        private void Update()
        {
            TAnimCore anim = TextAnimator;
            if (anim == null) return;
            int length = anim.CurrentText().Length;
            if (anim.visibleLetters < length)
                anim.visibleLetters = System.Math.Min(length, anim.visibleLetters + anim.time.deltaTime / SecondsPerLetter);
        }
    }

    public class TypingInfo
    {
    }

    public static class FormatUtils
    {
        public static bool TryGetFloat(string value, float defaultValue, out float result)
        {
            if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                return true;
            result = defaultValue;
            return false;
        }
    }
}

namespace Febucci.UI
{
    public class TextAnimator_TMP : Febucci.UI.Core.TAnimCore
    {
    }
}
