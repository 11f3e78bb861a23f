// Stand-in for the Pixel Crushers Dialogue System's running conversation (ConversationController, ConversationState, Subtitle, CharacterInfo, FormattedText, Response, Sequencer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class CharacterInfo
    {
        public int id;
        public string Name;
        public Transform transform;
        public bool IsPlayer;

        internal CharacterInfo(Actor actor, int id, Transform transform)
        {
            this.id = id;
            Name = actor != null ? (actor.AssignedField("Display Name") != null ? actor.LookupValue("Display Name") : actor.Name) : string.Empty;
            IsPlayer = actor != null && actor.IsPlayer;
            this.transform = transform;
        }
    }

    public class FormattedText
    {
        public string text;

        public FormattedText(string text) { this.text = text ?? string.Empty; }

        // [var=Name] and [lua(code)] tags are replaced by their Lua values, as the Dialogue System does.
        internal static FormattedText Parse(string s)
        {
            if (string.IsNullOrEmpty(s)) return new FormattedText(string.Empty);
            // Only [var=] and [lua()] are replaced; other Dialogue System markup, such as [em1]
            // emphasis or [pic=2] portrait tags, is left in the text as written.
            s = Regex.Replace(s, @"\[var=([^\]]+)\]", m => DialogueLua.GetVariable(m.Groups[1].Value).asString);
            s = Regex.Replace(s, @"\[lua\((.*?)\)\]", m => Lua.Run("return " + m.Groups[1].Value).asString);
            return new FormattedText(s);
        }
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;

        internal Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText;
            this.sequence = sequence;
            this.dialogueEntry = dialogueEntry;
        }
    }

    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public bool enabled;

        public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
            this.enabled = enabled;
        }
    }

    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses;
        public Response[] pcResponses;

        public bool hasNPCResponse { get { return npcResponses.Length > 0; } }
        public bool hasPCResponses { get { return pcResponses.Length > 0; } }
        public bool hasAnyResponses { get { return hasNPCResponse || hasPCResponses; } }
    }

    // Sequencer messages: commands written "Command()@Message(Name)" run when Sequencer.Message("Name") is called
    // (the subtitle panel sends "Typed" when its typewriter has shown all letters).
    public static class Sequencer
    {
        public static void Message(string message)
        {
            ConversationController c = DialogueManager.conversationController;
            if (c != null && c.isActive) c.OnSequencerMessage(message);
        }
    }

    public class ConversationController
    {
        private readonly DialogueSystemController dm;
        private readonly Conversation conversation;
        private readonly Transform actor, conversant;
        private AbstractDialogueUI ui;
        private int version;
        private bool waitingForResponse;
        private readonly List<KeyValuePair<string, string>> pendingMessageCommands = new List<KeyValuePair<string, string>>();

        public bool isActive { get; private set; }
        public ConversationState currentState { get; private set; }

        internal ConversationController(DialogueSystemController dm, Conversation conversation, Transform actor, Transform conversant)
        {
            this.dm = dm;
            this.conversation = conversation;
            this.conversant = conversant;
            // A trigger fired with its own transform as interactor: the conversation's actor is looked up in the scene.
            if (actor == null || actor == conversant)
            {
                Actor a = dm.masterDatabase.GetActor(conversation.ActorID);
                actor = FindActorTransform(a, true) ?? actor;
            }
            this.actor = actor;
        }

        private DialogueDatabase Database { get { return dm.masterDatabase; } }

        internal bool HasValidStart()
        {
            DialogueEntry start = conversation.GetFirstDialogueEntry();
            if (start == null) return false;
            if (!string.IsNullOrEmpty(start.DialogueText) || start.outgoingLinks.Count == 0) return true;
            foreach (Link link in start.outgoingLinks)
            {
                DialogueEntry e = Database.GetDialogueEntry(link);
                if (e != null && Lua.IsTrue(e.conditionsString)) return true;
            }
            return false;
        }

        internal void Begin()
        {
            isActive = true;
            ui = dm.FindDialogueUI();
            Actor a = Database.GetActor(conversation.ActorID), c = Database.GetActor(conversation.ConversantID);
            DialogueLua.SetVariable("Actor", a != null ? a.Name : (actor != null ? actor.name : string.Empty));
            DialogueLua.SetVariable("Conversant", c != null ? c.Name : (conversant != null ? conversant.name : string.Empty));
            if (ui != null) ui.Open();
            var done = new List<GameObject>();
            SendOnce(done, actor, "OnConversationStart", conversant);
            SendOnce(done, conversant, "OnConversationStart", actor);
            SendOnce(done, dm.transform, "OnConversationStart", actor);
            if (isActive) GotoEntry(conversation.GetFirstDialogueEntry());
        }

        // Finds a participant in the scene: a DialogueActor for that actor, else a GameObject of that name,
        // else (for the player) the object carrying the ProximitySelector.
        private static Transform FindActorTransform(Actor a, bool lookForPlayer)
        {
            if (a == null) return null;
            foreach (DialogueActor da in UnityEngine.Object.FindObjectsOfType<DialogueActor>())
                if (da.actor == a.Name) return da.transform;
            GameObject go = GameObject.Find(a.Name);
            if (go != null) return go.transform;
            if (lookForPlayer && a.IsPlayer)
            {
                ProximitySelector ps = UnityEngine.Object.FindObjectOfType<ProximitySelector>();
                if (ps != null) return ps.transform;
            }
            return null;
        }

        private Transform ParticipantTransform(int actorID)
        {
            if (actorID == conversation.ActorID && actor != null) return actor;
            if (actorID == conversation.ConversantID && conversant != null) return conversant;
            return FindActorTransform(Database.GetActor(actorID), true);
        }

        private CharacterInfo Info(int actorID)
        {
            return new CharacterInfo(Database.GetActor(actorID), actorID, ParticipantTransform(actorID));
        }

        private static void SendOnce(List<GameObject> done, Transform target, string message, object arg)
        {
            if (target == null || done.Contains(target.gameObject)) return;
            done.Add(target.gameObject);
            target.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // Each GameObject once: the participants, the line's speaker and listener, and the Dialogue Manager.
        private void SendToAll(string message, object arg, params Transform[] extra)
        {
            var done = new List<GameObject>();
            var targets = new List<Transform> { actor, conversant };
            targets.AddRange(extra);
            targets.Add(dm.transform);
            foreach (Transform t in targets) SendOnce(done, t, message, arg);
        }

        private bool IsPlayerEntry(DialogueEntry e)
        {
            Actor a = Database.GetActor(e.ActorID);
            return a != null && a.IsPlayer;
        }

        private void GotoEntry(DialogueEntry entry)
        {
            if (!isActive) return;
            if (entry == null) { Stop(); return; }
            int v = ++version;
            waitingForResponse = false;
            pendingMessageCommands.Clear();
            if (!string.IsNullOrWhiteSpace(entry.userScript)) Lua.Run(entry.userScript);
            if (v != version || !isActive) return;

            var npc = new List<Response>();
            var pc = new List<Response>();
            foreach (Link link in entry.outgoingLinks)
            {
                DialogueEntry dest = Database.GetDialogueEntry(link);
                if (dest == null || !Lua.IsTrue(dest.conditionsString)) continue;
                string menu = string.IsNullOrEmpty(dest.currentMenuText) ? dest.currentDialogueText : dest.currentMenuText;
                if (IsPlayerEntry(dest)) pc.Add(new Response(FormattedText.Parse(menu), dest, true));
                else npc.Add(new Response(FormattedText.Parse(dest.currentDialogueText), dest, true));
            }
            var subtitle = new Subtitle(Info(entry.ActorID), Info(entry.ConversantID), FormattedText.Parse(entry.currentDialogueText), entry.Sequence, entry);
            currentState = new ConversationState { subtitle = subtitle, npcResponses = npc.ToArray(), pcResponses = pc.ToArray() };

            // Only OnConversationLine is sent for a line; the Dialogue System also sends
            // OnConversationLineEnd when a line finishes, which this stub never sends.
            SendToAll("OnConversationLine", subtitle, subtitle.speakerInfo.transform, subtitle.listenerInfo.transform);
            if (v != version || !isActive) return;
            bool hasText = !string.IsNullOrEmpty(subtitle.formattedText.text);
            if (hasText)
            {
                // Writing the line to standard output is this stub's own addition; the Dialogue
                // System has no such echo.
                Console.WriteLine(subtitle.speakerInfo.Name + ": " + Plain(subtitle.formattedText.text));
                if (ui != null) ui.ShowSubtitle(subtitle);
            }
            if (v != version || !isActive) return;
            PlaySequence(subtitle.sequence, v, !hasText);
        }

        internal static string Plain(string s) { return Regex.Replace(s ?? string.Empty, "<[^>]*>", string.Empty); }

        // The entry's sequence: commands separated by ';', each optionally "@seconds" or "@Message(Name)".
        // SendMessage(method, arg, object) and Continue() are carried out; other commands are ignored.
        private void PlaySequence(string sequence, int v, bool autoAdvance)
        {
            float longest = 0f;
            foreach (string raw in SplitCommands(sequence ?? string.Empty))
            {
                string command = raw.Trim();
                if (command.Length == 0) continue;
                if (command.StartsWith("required ", StringComparison.Ordinal)) command = command.Substring(9).Trim();
                string at = null;
                int close = command.IndexOf(')');
                int atIndex = command.IndexOf('@', close < 0 ? 0 : close);
                if (atIndex >= 0) { at = command.Substring(atIndex + 1).Trim(); command = command.Substring(0, atIndex).Trim(); }
                Match delay = Regex.Match(command, @"^Delay\s*\(\s*([0-9.]+)\s*\)$");
                float delaySeconds;
                if (delay.Success && float.TryParse(delay.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out delaySeconds))
                    longest = Math.Max(longest, delaySeconds);
                if (at == null) { RunCommand(command, v); if (v != version || !isActive) return; continue; }
                Match m = Regex.Match(at, @"^Message\((.*)\)$");
                if (m.Success) { pendingMessageCommands.Add(new KeyValuePair<string, string>(m.Groups[1].Value.Trim(), command)); continue; }
                // Any other suffix, such as the Dialogue System's @{{end}} timing keyword, fails
                // this parse, so the command is dropped without ever running.
                float seconds;
                if (float.TryParse(at, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    longest = Math.Max(longest, seconds);
                    dm.Later(RunLater(command, seconds, v));
                }
            }
            if (autoAdvance) dm.Later(AdvanceLater(longest, v));
        }

        private static IEnumerable<string> SplitCommands(string sequence)
        {
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < sequence.Length; i++)
            {
                char ch = sequence[i];
                if (ch == '"') quoted = !quoted;
                else if (!quoted && ch == '(') depth++;
                else if (!quoted && ch == ')') depth--;
                else if (!quoted && depth == 0 && (ch == ';' || ch == '\n')) { yield return sequence.Substring(start, i - start); start = i + 1; }
            }
            yield return sequence.Substring(start);
        }

        private IEnumerator RunLater(string command, float seconds, int v)
        {
            yield return new WaitForSeconds(seconds);
            if (v == version && isActive) RunCommand(command, v);
        }

        private IEnumerator AdvanceLater(float seconds, int v)
        {
            if (seconds > 0f) yield return new WaitForSeconds(seconds);
            yield return null;
            if (v == version && isActive && !waitingForResponse) Advance();
        }

        private IEnumerator ContinueNextFrame(int v)
        {
            yield return null;
            if (v == version && isActive) Continue();
        }

        internal void OnSequencerMessage(string message)
        {
            int v = version;
            foreach (var p in pendingMessageCommands.ToArray())
            {
                if (p.Key != message) continue;
                pendingMessageCommands.Remove(p);
                RunCommand(p.Value, v);
                if (v != version || !isActive) return;
            }
        }

        private void RunCommand(string command, int v)
        {
            Match m = Regex.Match(command, @"^(\w+)\s*\((.*)\)$", RegexOptions.Singleline);
            if (!m.Success) return;
            string name = m.Groups[1].Value;
            var args = new List<string>();
            foreach (string a in m.Groups[2].Value.Split(',')) args.Add(a.Trim().Trim('"'));
            if (name == "Continue") dm.Later(ContinueNextFrame(v));
            else if (name == "SendMessage" && args.Count > 0 && args[0].Length > 0)
            {
                string arg = args.Count > 1 ? args[1] : string.Empty;
                string subject = args.Count > 2 ? args[2] : string.Empty;
                Transform target = subject.Length == 0 || subject == "speaker" ? currentState.subtitle.speakerInfo.transform
                    : subject == "listener" ? currentState.subtitle.listenerInfo.transform : null;
                GameObject go = target != null ? target.gameObject : (subject.Length > 0 && subject != "speaker" && subject != "listener" ? GameObject.Find(subject) : null);
                if (go == null) { Debug.LogWarning("Dialogue System: SendMessage(" + args[0] + "): no GameObject '" + subject + "'"); return; }
                if (arg.Length == 0) go.SendMessage(args[0]);
                else go.SendMessage(args[0], arg);
            }
        }

        // The line is done (continue button or Continue()): the next NPC line, the response menu, or the end.
        private void Advance()
        {
            ConversationState state = currentState;
            if (state.hasNPCResponse) { GotoEntry(state.npcResponses[0].destinationEntry); return; }
            if (!state.hasPCResponses) { Stop(); return; }
            int v = version;
            waitingForResponse = true;
            SendToAll("OnConversationResponseMenu", state.pcResponses);
            if (v != version || !isActive || !waitingForResponse) return;
            // Like the subtitle echo, listing the responses on standard output happens only in
            // this stub.
            foreach (Response r in state.pcResponses) Console.WriteLine("  > " + Plain(r.formattedText.text));
            if (ui != null) ui.ShowResponses(state.subtitle, state.pcResponses, 0f);
        }

        // Continue button: ends the current line; with a one-response menu up, it takes that response.
        internal void Continue()
        {
            if (!isActive) return;
            if (waitingForResponse)
            {
                if (currentState.pcResponses.Length == 1) SelectResponse(currentState.pcResponses[0]);
                return;
            }
            Advance();
        }

        internal void SelectResponse(Response response)
        {
            if (!isActive || response == null || !response.enabled) return;
            waitingForResponse = false;
            if (ui != null) ui.HideResponses();
            GotoEntry(response.destinationEntry);
        }

        public void GotoFirstResponse()
        {
            if (!isActive || currentState == null) return;
            if (currentState.hasPCResponses) SelectResponse(currentState.pcResponses[0]);
            else if (currentState.hasNPCResponse) GotoEntry(currentState.npcResponses[0].destinationEntry);
            else Stop();
        }

        internal void Stop()
        {
            if (!isActive) return;
            isActive = false;
            version++;
            waitingForResponse = false;
            pendingMessageCommands.Clear();
            if (ui != null) ui.Close();
            var done = new List<GameObject>();
            SendOnce(done, actor, "OnConversationEnd", conversant);
            SendOnce(done, conversant, "OnConversationEnd", actor);
            SendOnce(done, dm.transform, "OnConversationEnd", actor);
        }
    }
}
