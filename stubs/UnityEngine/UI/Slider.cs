// Stand-in for Unity UI's Slider (UnityEngine.UI): value kept within 0..1; a change raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float v;

        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return v; }
            set
            {
                float next = Mathf.Clamp01(value);
                if (next == v) return;
                v = next;
                onValueChanged.Invoke(v);
            }
        }
    }
}
