// Stand-in for the Pixel Crushers Dialogue System's Dialogue Manager (DialogueManager static facade, DialogueSystemController component).
using System.Collections;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public AbstractDialogueUI dialogueUI;
        public bool dontDestroyOnLoad = true;
        public bool allowOnlyOneInstance = true;

        private DialogueDatabase master;
        internal ConversationController controller;

        public DialogueDatabase masterDatabase { get { Initialize(); return master; } }

        private void Awake()
        {
            DialogueSystemController existing = DialogueManager.current;
            if (allowOnlyOneInstance && existing != null && existing != this)
            {
                Destroy(gameObject);
                return;
            }
            DialogueManager.current = this;
            if (dontDestroyOnLoad && transform.parent == null) DontDestroyOnLoad(gameObject);
            Initialize();
        }

        private void Start() { Initialize(); }

        // Takes initialDatabase as the master database (once it is set) and fills Lua from it.
        internal void Initialize()
        {
            if (master != null || initialDatabase == null) return;
            master = initialDatabase;
            Lua.InitFromDatabase(master);
        }

        public void ResetDatabase() { ResetDatabase(DatabaseResetOptions.RevertToDefault); }

        /// <summary>
        /// The options argument is ignored here, so Lua is refilled from the master database in
        /// every case; the Dialogue System uses the option to choose whether loaded databases are
        /// kept or reverted to the initial one.
        /// </summary>
        public void ResetDatabase(DatabaseResetOptions databaseResetOptions)
        {
            Initialize();
            Lua.InitFromDatabase(master);
        }

        internal AbstractDialogueUI FindDialogueUI()
        {
            if (dialogueUI == null) dialogueUI = GetComponentInChildren<AbstractDialogueUI>(true);
            if (dialogueUI == null) dialogueUI = FindObjectOfType<AbstractDialogueUI>();
            return dialogueUI;
        }

        internal void Later(IEnumerator routine) { StartCoroutine(routine); }
    }

    public static class DialogueManager
    {
        internal static DialogueSystemController current;

        public static DialogueSystemController instance
        {
            get
            {
                if (current == null) current = Object.FindObjectOfType<DialogueSystemController>();
                return current;
            }
        }

        internal static void EnsureInitialized()
        {
            DialogueSystemController dm = instance;
            if (dm != null) dm.Initialize();
        }

        public static DialogueDatabase masterDatabase { get { return instance != null ? instance.masterDatabase : null; } }
        public static AbstractDialogueUI dialogueUI { get { return instance != null ? instance.FindDialogueUI() : null; } }
        public static StandardDialogueUI standardDialogueUI { get { return dialogueUI as StandardDialogueUI; } }
        public static ConversationController conversationController { get { return instance != null ? instance.controller : null; } }
        public static ConversationState currentConversationState { get { return conversationController != null ? conversationController.currentState : null; } }
        public static bool isConversationActive { get { return conversationController != null && conversationController.isActive; } }

        // Starts a conversation between actor and conversant (only one at a time, as by default in the Dialogue System).
        public static void StartConversation(string title, Transform actor, Transform conversant)
        {
            DialogueSystemController dm = instance;
            if (dm == null) { Debug.LogWarning("Dialogue System: no Dialogue Manager to start conversation '" + title + "'"); return; }
            if (isConversationActive) { Debug.LogWarning("Dialogue System: another conversation is active; not starting '" + title + "'"); return; }
            Conversation conversation = dm.masterDatabase != null ? dm.masterDatabase.GetConversation(title) : null;
            if (conversation == null) { Debug.LogWarning("Dialogue System: conversation '" + title + "' not found"); return; }
            var c = new ConversationController(dm, conversation, actor, conversant);
            if (!c.HasValidStart()) return;
            dm.controller = c;
            c.Begin();
        }

        public static void StopAllConversations()
        {
            if (isConversationActive) conversationController.Stop();
        }
    }
}
