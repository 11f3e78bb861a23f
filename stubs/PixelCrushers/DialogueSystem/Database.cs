// Stand-in for the Pixel Crushers Dialogue System's dialogue database (DialogueDatabase, Actor, Item, Variable, Field, Conversation, DialogueEntry, Link), loaded from a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum DatabaseResetOptions { RevertToDefault, KeepAllLoaded }

    public enum FieldType { Text, Number, Boolean }

    public class Field
    {
        public string title;
        public string value;
        public FieldType type;

        public Field(string title, string value, FieldType type) { this.title = title; this.value = value; this.type = type; }

        internal static Field Lookup(List<Field> fields, string title)
        {
            if (fields == null) return null;
            foreach (Field f in fields) if (f.title == title) return f;
            return null;
        }

        public static string LookupValue(List<Field> fields, string title)
        {
            Field f = Lookup(fields, title);
            return f == null ? null : f.value;
        }

        public static bool LookupBool(List<Field> fields, string title)
        {
            return string.Equals(LookupValue(fields, title), "true", StringComparison.OrdinalIgnoreCase);
        }

        internal static int LookupInt(List<Field> fields, string title)
        {
            double d;
            return double.TryParse(LookupValue(fields, title), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        internal static void Set(List<Field> fields, string title, string value, FieldType type)
        {
            Field f = Lookup(fields, title);
            if (f == null) fields.Add(new Field(title, value, type));
            else { f.value = value; f.type = type; }
        }
    }

    // An actor, item, quest, variable or conversation: an id and its fields.
    public class Asset
    {
        public int id;
        public List<Field> fields = new List<Field>();

        public string Name { get { return LookupValue("Name"); } }
        public string LookupValue(string title) { return Field.LookupValue(fields, title); }
        public int LookupInt(string title) { return Field.LookupInt(fields, title); }
        public bool FieldExists(string title) { return Field.Lookup(fields, title) != null; }

        public Field AssignedField(string title)
        {
            Field f = Field.Lookup(fields, title);
            return f != null && !string.IsNullOrEmpty(f.value) ? f : null;
        }
    }

    public class Actor : Asset
    {
        public List<Sprite> spritePortraits = new List<Sprite>();
        internal bool IsPlayer { get { return Field.LookupBool(fields, "IsPlayer"); } }
    }

    public class Item : Asset
    {
        public bool IsItem { get { return Field.LookupBool(fields, "Is Item"); } }
    }

    public class Variable : Asset
    {
    }

    public class Link
    {
        public int destinationConversationID, destinationDialogueID;
    }

    public class DialogueEntry
    {
        public int id;
        public int conversationID;
        public List<Field> fields = new List<Field>();
        public List<Link> outgoingLinks = new List<Link>();
        public string conditionsString = string.Empty;
        public string userScript = string.Empty;

        public int ActorID { get { return Field.LookupInt(fields, "Actor"); } }
        public int ConversantID { get { return Field.LookupInt(fields, "Conversant"); } }
        public string DialogueText { get { return Field.LookupValue(fields, "Dialogue Text") ?? string.Empty; } set { Field.Set(fields, "Dialogue Text", value, FieldType.Text); } }
        /// <summary>
        /// Always returns the Dialogue Text field whatever the language, as currentMenuText does
        /// for Menu Text; the Dialogue System's versions pick the current language's localized
        /// field when one is set.
        /// </summary>
        public string currentDialogueText { get { return DialogueText; } }
        public string subtitleText { get { return DialogueText; } }
        public string currentMenuText { get { return Field.LookupValue(fields, "Menu Text") ?? string.Empty; } }
        public string Sequence { get { return Field.LookupValue(fields, "Sequence") ?? string.Empty; } set { Field.Set(fields, "Sequence", value, FieldType.Text); } }
    }

    public class Conversation : Asset
    {
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public string Title { get { return LookupValue("Title"); } }
        public int ActorID { get { return LookupInt("Actor"); } }
        public int ConversantID { get { return LookupInt("Conversant"); } }

        public DialogueEntry GetDialogueEntry(int entryID)
        {
            foreach (DialogueEntry e in dialogueEntries) if (e.id == entryID) return e;
            return null;
        }

        internal DialogueEntry GetFirstDialogueEntry()
        {
            return GetDialogueEntry(0) ?? (dialogueEntries.Count > 0 ? dialogueEntries[0] : null);
        }
    }

    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Item> items = new List<Item>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id)
        {
            foreach (Actor a in actors) if (a.id == id) return a;
            return null;
        }

        public Actor GetActor(string actorName)
        {
            foreach (Actor a in actors) if (a.Name == actorName) return a;
            return null;
        }

        public Conversation GetConversation(string title)
        {
            foreach (Conversation c in conversations) if (c.Title == title) return c;
            return null;
        }

        public Conversation GetConversation(int id)
        {
            foreach (Conversation c in conversations) if (c.id == id) return c;
            return null;
        }

        public DialogueEntry GetDialogueEntry(Link link)
        {
            Conversation c = GetConversation(link.destinationConversationID);
            return c == null ? null : c.GetDialogueEntry(link.destinationDialogueID);
        }

        // Loads a database from a JSON file (a path relative to Application.dataPath/Data, or absolute). Format:
        // { "template": { "actor": {fields}, "item": {fields}, "quest": {fields}, "entry": {fields} },   (optional default fields)
        //   "actors": [ { "id": 1, "name": "Player", "isPlayer": true, "portraits": ["PlayerClosed", "PlayerOpen"], "fields": { "Status": "None", "PortraitIndex": 0 } } ],
        //   "items": [ { "id": 1, "name": "Mop", "fields": { "Count": 0 } } ],
        //   "quests": [ { "id": 100, "name": "FinalMorningTime", "state": "unassigned", "entries": ["unassigned", "active"], "fields": {} } ],
        //   "variables": { "Apples": 0, "StudyHall": false, "Inventory": "" },
        //   "conversations": [ { "id": 1, "title": "Teacher", "actor": "Player", "conversant": "Teacher",
        //       "entries": [ { "id": 0, "actor": "Teacher", "conversant": "Player", "text": "", "menuText": "", "condition": "",
        //                      "script": "", "sequence": "", "fields": { "UsesApple": false }, "links": [1, { "conversation": "Other", "entry": 0 }] } ] } ] }
        // Field values are JSON strings, numbers or booleans; an entry's actor/conversant default to the conversation's.
        public static DialogueDatabase Load(string file)
        {
            string path = Path.IsPathRooted(file) ? file : Path.Combine(Application.dataPath, "Data", file);
            DialogueDatabase db = CreateInstance<DialogueDatabase>();
            db.name = Path.GetFileNameWithoutExtension(path);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement root = doc.RootElement;
                JsonElement template = Get(root, "template");
                int nextId = 1;
                foreach (JsonElement a in Array(root, "actors"))
                {
                    Actor actor = new Actor();
                    ReadAsset(actor, a, ref nextId);
                    Field.Set(actor.fields, "IsPlayer", Bool(a, "isPlayer") ? "True" : "False", FieldType.Boolean);
                    foreach (JsonElement p in Array(a, "portraits")) actor.spritePortraits.Add(new Sprite(p.GetString()));
                    AddTemplate(actor.fields, template, "actor");
                    db.actors.Add(actor);
                }
                foreach (JsonElement i in Array(root, "items"))
                {
                    Item item = new Item();
                    ReadAsset(item, i, ref nextId);
                    Field.Set(item.fields, "Is Item", "True", FieldType.Boolean);
                    AddTemplate(item.fields, template, "item");
                    db.items.Add(item);
                }
                foreach (JsonElement q in Array(root, "quests"))
                {
                    Item quest = new Item();
                    ReadAsset(quest, q, ref nextId);
                    Field.Set(quest.fields, "Is Item", "False", FieldType.Boolean);
                    Field.Set(quest.fields, "State", Str(q, "state") ?? "unassigned", FieldType.Text);
                    int n = 0;
                    foreach (JsonElement e in Array(q, "entries"))
                    {
                        n++;
                        Field.Set(quest.fields, "Entry " + n + " State", e.ValueKind == JsonValueKind.String ? e.GetString() : "unassigned", FieldType.Text);
                    }
                    Field.Set(quest.fields, "Entry Count", n.ToString(CultureInfo.InvariantCulture), FieldType.Number);
                    AddTemplate(quest.fields, template, "quest");
                    db.items.Add(quest);
                }
                JsonElement vars = Get(root, "variables");
                if (vars.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty p in vars.EnumerateObject())
                    {
                        Variable v = new Variable { id = nextId++ };
                        Field.Set(v.fields, "Name", p.Name, FieldType.Text);
                        Field initial = ToField("Initial Value", p.Value);
                        Field.Set(v.fields, initial.title, initial.value, initial.type);
                        db.variables.Add(v);
                    }
                }
                var titles = new Dictionary<string, int>();
                var pending = new List<KeyValuePair<DialogueEntry, JsonElement>>();
                foreach (JsonElement c in Array(root, "conversations"))
                {
                    Conversation conv = new Conversation { id = Int(c, "id", nextId++) };
                    Field.Set(conv.fields, "Title", Str(c, "title") ?? ("Conversation " + conv.id), FieldType.Text);
                    int actorId = db.ActorId(Str(c, "actor")), conversantId = db.ActorId(Str(c, "conversant"));
                    Field.Set(conv.fields, "Actor", actorId.ToString(CultureInfo.InvariantCulture), FieldType.Number);
                    Field.Set(conv.fields, "Conversant", conversantId.ToString(CultureInfo.InvariantCulture), FieldType.Number);
                    titles[conv.Title] = conv.id;
                    int entryId = 0;
                    foreach (JsonElement e in Array(c, "entries"))
                    {
                        DialogueEntry entry = new DialogueEntry { id = Int(e, "id", entryId), conversationID = conv.id };
                        entryId = entry.id + 1;
                        string speaker = Str(e, "actor"), listener = Str(e, "conversant");
                        Field.Set(entry.fields, "Actor", (speaker != null ? db.ActorId(speaker) : actorId).ToString(CultureInfo.InvariantCulture), FieldType.Number);
                        Field.Set(entry.fields, "Conversant", (listener != null ? db.ActorId(listener) : conversantId).ToString(CultureInfo.InvariantCulture), FieldType.Number);
                        Field.Set(entry.fields, "Menu Text", Str(e, "menuText") ?? string.Empty, FieldType.Text);
                        entry.DialogueText = Str(e, "text") ?? string.Empty;
                        entry.Sequence = Str(e, "sequence") ?? string.Empty;
                        entry.conditionsString = Str(e, "condition") ?? string.Empty;
                        entry.userScript = Str(e, "script") ?? string.Empty;
                        ReadFields(entry.fields, Get(e, "fields"));
                        AddTemplate(entry.fields, template, "entry");
                        conv.dialogueEntries.Add(entry);
                        pending.Add(new KeyValuePair<DialogueEntry, JsonElement>(entry, e));
                    }
                    db.conversations.Add(conv);
                }
                foreach (var p in pending)
                {
                    foreach (JsonElement l in Array(p.Value, "links"))
                    {
                        Link link = new Link { destinationConversationID = p.Key.conversationID };
                        if (l.ValueKind == JsonValueKind.Number) link.destinationDialogueID = l.GetInt32();
                        else
                        {
                            JsonElement target = Get(l, "conversation");
                            if (target.ValueKind == JsonValueKind.Number) link.destinationConversationID = target.GetInt32();
                            else if (target.ValueKind == JsonValueKind.String && !titles.TryGetValue(target.GetString(), out link.destinationConversationID))
                                Debug.LogWarning("Dialogue database " + file + ": link to unknown conversation '" + target.GetString() + "'");
                            link.destinationDialogueID = Int(l, "entry", 0);
                        }
                        p.Key.outgoingLinks.Add(link);
                    }
                }
            }
            return db;
        }

        private int ActorId(string actorName)
        {
            if (string.IsNullOrEmpty(actorName)) return 0;
            Actor a = GetActor(actorName);
            if (a == null) { Debug.LogWarning("Dialogue database " + name + ": unknown actor '" + actorName + "'"); return 0; }
            return a.id;
        }

        private static void ReadAsset(Asset asset, JsonElement e, ref int nextId)
        {
            asset.id = Int(e, "id", nextId);
            nextId = Math.Max(nextId, asset.id + 1);
            Field.Set(asset.fields, "Name", Str(e, "name") ?? string.Empty, FieldType.Text);
            ReadFields(asset.fields, Get(e, "fields"));
        }

        private static void ReadFields(List<Field> fields, JsonElement obj)
        {
            if (obj.ValueKind != JsonValueKind.Object) return;
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                Field f = ToField(p.Name, p.Value);
                Field.Set(fields, f.title, f.value, f.type);
            }
        }

        private static void AddTemplate(List<Field> fields, JsonElement template, string kind)
        {
            JsonElement t = Get(template, kind);
            if (t.ValueKind != JsonValueKind.Object) return;
            foreach (JsonProperty p in t.EnumerateObject())
                if (Field.Lookup(fields, p.Name) == null) fields.Add(ToField(p.Name, p.Value));
        }

        private static Field ToField(string title, JsonElement v)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.True: return new Field(title, "True", FieldType.Boolean);
                case JsonValueKind.False: return new Field(title, "False", FieldType.Boolean);
                case JsonValueKind.Number: return new Field(title, v.GetDouble().ToString(CultureInfo.InvariantCulture), FieldType.Number);
                case JsonValueKind.String: return new Field(title, v.GetString(), FieldType.Text);
                default: return new Field(title, string.Empty, FieldType.Text);
            }
        }

        private static JsonElement Get(JsonElement e, string name)
        {
            JsonElement v;
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out v) ? v : default(JsonElement);
        }

        private static IEnumerable<JsonElement> Array(JsonElement e, string name)
        {
            JsonElement v = Get(e, name);
            if (v.ValueKind == JsonValueKind.Array) foreach (JsonElement x in v.EnumerateArray()) yield return x;
        }

        private static string Str(JsonElement e, string name)
        {
            JsonElement v = Get(e, name);
            return v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        private static int Int(JsonElement e, string name, int fallback)
        {
            JsonElement v = Get(e, name);
            return v.ValueKind == JsonValueKind.Number ? v.GetInt32() : fallback;
        }

        private static bool Bool(JsonElement e, string name)
        {
            return Get(e, name).ValueKind == JsonValueKind.True;
        }
    }
}
