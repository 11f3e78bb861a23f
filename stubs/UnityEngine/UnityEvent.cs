// Stand-in for Unity's UnityEvent, UnityEvent<T0>, UnityAction and UnityAction<T0> (UnityEngine.Events).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    public abstract class UnityEventBase { }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        /// <summary>
        /// Only listeners added in code run, while Unity's Invoke also calls persistent listeners
        /// set in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}
