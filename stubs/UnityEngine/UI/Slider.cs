// Stand-in for Unity UI's Slider (UnityEngine.UI): value kept within its range; a change raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float v;

        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return v; }
            set
            {
                float next = Mathf.Clamp(value, minValue, maxValue);
                if (next == v) return;
                v = next;
                onValueChanged.Invoke(v);
            }
        }
    }
}
