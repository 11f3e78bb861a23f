// Stand-in for Unity's Component (UnityEngine): a part of a GameObject.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Component, this has no tag, CompareTag, TryGetComponent or SendMessage.
    /// </summary>
    public class Component : Object
    {
        internal GameObject attachedTo;
        internal bool awoken, started, onEnabled;

        public GameObject gameObject { get { return attachedTo; } internal set { attachedTo = value; } }
        public Transform transform { get { return attachedTo.transform; } }

        internal virtual bool IsEnabled { get { return true; } }

        public T GetComponent<T>() { return attachedTo.GetComponent<T>(); }
        public T[] GetComponents<T>() { return attachedTo.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return attachedTo.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return attachedTo.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return attachedTo.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return attachedTo.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return attachedTo.GetComponentInParent<T>(false); }
    }
}
