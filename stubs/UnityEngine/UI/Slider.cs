// Stand-in for Unity UI's Slider (UnityEngine.UI): value kept within 0..1; a change raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float sliderValue;

        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return sliderValue; }
            set
            {
                // The range is fixed at 0..1, whereas Unity clamps to minValue..maxValue, which
                // default to 0 and 1.
                float next = Mathf.Clamp01(value);
                if (next == sliderValue) return;
                sliderValue = next;
                onValueChanged.Invoke(sliderValue);
            }
        }
    }
}
