// Stand-in for the Pixel Crushers Dialogue System's conversation starters (DialogueSystemTrigger, Usable, ProximitySelector, DialogueActor).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Only OnUse exists in this stub; the Dialogue System's trigger can also fire on start, on
    /// trigger entry, on enable and on other events.
    /// </summary>
    public enum DialogueSystemTriggerEvent { OnUse }

    // Marks a GameObject as the scene object of a database actor (by name).
    public class DialogueActor : MonoBehaviour
    {
        public string actor;
    }

    // Turns the conversation messages that its object receives into events that the scene wires.
    public class DialogueSystemEvents : MonoBehaviour
    {
        [System.Serializable]
        public class ConversationEvents
        {
            public UnityEvent<Transform> onConversationEnd = new UnityEvent<Transform>();
        }

        public ConversationEvents conversationEvents = new ConversationEvents();

        private void OnConversationEnd(Transform actor)
        {
            conversationEvents.onConversationEnd.Invoke(actor);
        }
    }

    // Marks an object the player can use; the ProximitySelector sends it OnUse(Transform user).
    public class Usable : MonoBehaviour
    {
    }

    public class DialogueSystemTrigger : MonoBehaviour
    {
        public DialogueSystemTriggerEvent trigger = DialogueSystemTriggerEvent.OnUse;
        public string conversation;
        public Transform conversationActor;
        public Transform conversationConversant;
        public UnityEvent onExecute = new UnityEvent();

        public void OnUse(Transform actor)
        {
            if (trigger == DialogueSystemTriggerEvent.OnUse && isActiveAndEnabled) Fire(actor);
        }

        // Starts the conversation between the actor (conversationActor, else the interactor) and the conversant (conversationConversant,
        // else this object), if it has one, then invokes onExecute.
        public void Fire(Transform actor)
        {
            // This stub checks no conditions, unlike the Dialogue System's trigger, which fires
            // only when its Condition passes.
            if (!string.IsNullOrEmpty(conversation))
                DialogueManager.StartConversation(conversation, conversationActor != null ? conversationActor : actor,
                    conversationConversant != null ? conversationConversant : transform);
            onExecute.Invoke();
        }
    }

    // On the player, with a trigger collider (and a Rigidbody2D): tracks the Usables whose colliders it touches;
    // the nearest enabled one is the current selection.
    public class ProximitySelector : MonoBehaviour
    {
        public UnityEvent<Usable> onSelectedUsable = new UnityEvent<Usable>();
        public UnityEvent<Usable> onDeselectedUsable = new UnityEvent<Usable>();

        private readonly List<Usable> usablesInRange = new List<Usable>();
        private Usable selected;

        public Usable CurrentUsable { get { return selected; } }

        private void OnTriggerEnter2D(Collider2D other)
        {
            Usable u = other.GetComponent<Usable>();
            if (u != null && !usablesInRange.Contains(u)) usablesInRange.Add(u);
            UpdateSelection();
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            Usable u = other != null ? other.GetComponent<Usable>() : null;
            if (u != null) usablesInRange.Remove(u);
            UpdateSelection();
        }

        /// <summary>
        /// This stub reads no input; the Dialogue System's selector also calls UseCurrentSelection
        /// when its use key or button is pressed.
        /// </summary>
        private void Update() { UpdateSelection(); }

        private void OnDisable()
        {
            if (selected != null) { Usable old = selected; selected = null; onDeselectedUsable.Invoke(old); }
        }

        private static bool IsUsable(Usable u)
        {
            if (u == null || !u.isActiveAndEnabled) return false;
            Collider2D[] colliders = u.GetComponents<Collider2D>();
            if (colliders.Length == 0) return true;
            foreach (Collider2D c in colliders) if (c.enabled) return true;
            return false;
        }

        private void UpdateSelection()
        {
            usablesInRange.RemoveAll(u => u == null);
            Usable best = null;
            float bestDistance = float.MaxValue;
            foreach (Usable u in usablesInRange)
            {
                if (!IsUsable(u)) continue;
                float dx = u.transform.position.x - transform.position.x, dy = u.transform.position.y - transform.position.y, d = dx * dx + dy * dy;
                if (d < bestDistance) { best = u; bestDistance = d; }
            }
            if (best == selected) return;
            Usable old = selected;
            selected = best;
            if (old != null) onDeselectedUsable.Invoke(old);
            if (best != null) onSelectedUsable.Invoke(best);
        }

        // Sends OnUse(this transform) to the selected usable's GameObject (its DialogueSystemTrigger starts the conversation).
        public void UseCurrentSelection()
        {
            if (!isActiveAndEnabled) return;
            UpdateSelection();
            if (selected != null) selected.gameObject.SendMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
        }
    }
}
