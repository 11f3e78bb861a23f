// Stand-in for the Input System's PlayerInput and InputValue (UnityEngine.InputSystem), "Send Messages" behaviour.
using System;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        private readonly object value;
        public InputValue(object value) { this.value = value; }
        /// <summary>
        /// Buttons carry a Vector2 here, so Get&lt;float&gt; throws; Unity reads buttons as float.
        /// </summary>
        public TValue Get<TValue>() where TValue : struct { return (TValue)value; }
    }

    public class PlayerInput : MonoBehaviour
    {
        private static readonly string[] actions = { "Move", "Interact", "Bonk", "Eat", "Skip", "Fastforward", "Pause" };

        // Non-Unity: the host's input. Sends On<Action>(InputValue) to every component of this GameObject, as
        // Unity's "Send Messages" behaviour does; the value (the Move vector; ignored by button actions) is the InputValue.
        public void SendAction(string action, Vector2 value)
        {
            string name = Array.Find(actions, a => string.Equals(a, action, StringComparison.OrdinalIgnoreCase));
            if (name == null) throw new ArgumentException("Unknown input action: " + action);
            if (!isActiveAndEnabled) return;
            gameObject.SendMessage("On" + name, new InputValue(value), SendMessageOptions.DontRequireReceiver);
        }
    }
}
