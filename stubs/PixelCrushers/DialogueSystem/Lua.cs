// Stand-in for the Pixel Crushers Dialogue System's Lua layer (Lua, Lua.Result, DialogueLua, QuestLog, QuestState), run by MoonSharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        public struct Result
        {
            private readonly DynValue value;
            public Result(DynValue value) { this.value = value; }

            private bool IsNil { get { return value == null || value.IsNil(); } }

            public string asString
            {
                get
                {
                    if (IsNil) return string.Empty;
                    if (value.Type == DataType.Boolean) return value.Boolean ? "true" : "false";
                    if (value.Type == DataType.Number) return value.Number.ToString(CultureInfo.InvariantCulture);
                    return value.CastToString() ?? string.Empty;
                }
            }

            public int asInt
            {
                get
                {
                    if (IsNil) return 0;
                    if (value.Type == DataType.Number) return (int)value.Number;
                    if (value.Type == DataType.Boolean) return value.Boolean ? 1 : 0;
                    double d;
                    return double.TryParse(asString, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
                }
            }

            public bool asBool
            {
                get
                {
                    if (IsNil) return false;
                    if (value.Type == DataType.Boolean) return value.Boolean;
                    if (value.Type == DataType.Number) return value.Number != 0;
                    return string.Equals(asString, "true", StringComparison.OrdinalIgnoreCase);
                }
            }

            public string AsString { get { return asString; } }
            public bool AsBool { get { return asBool; } }
        }

        private static Script script;

        internal static Script Environment
        {
            get
            {
                if (script == null)
                {
                    // MoonSharp takes the UnityEngine stand-in types for Unity and prints a loader error; keep it quiet.
                    TextWriter output = Console.Out;
                    Console.SetOut(TextWriter.Null);
                    try { script = new Script(CoreModules.Preset_SoftSandbox); }
                    finally { Console.SetOut(output); }
                    Clear();
                }
                return script;
            }
        }

        internal static Table Table(string name)
        {
            DynValue t = Environment.Globals.Get(name);
            if (t.Type != DataType.Table)
            {
                t = DynValue.NewTable(Environment);
                Environment.Globals.Set(name, t);
                if (name == "Item") Environment.Globals.Set("Quest", t);
            }
            return t.Table;
        }

        // Fresh Variable, Actor and Item tables (Quest is the Item table, as the Dialogue System keeps it).
        internal static void Clear()
        {
            Script s = Environment;
            // Unlike the Dialogue System, no Location or Conversation tables are made here, so Lua
            // that indexes them fails with an error.
            s.Globals.Set("Variable", DynValue.NewTable(s));
            s.Globals.Set("Actor", DynValue.NewTable(s));
            DynValue items = DynValue.NewTable(s);
            s.Globals.Set("Item", items);
            s.Globals.Set("Quest", items);
            // Only these four quest functions are registered; Lua calling other Dialogue System
            // functions, such as ShowAlert or SetStatus, fails because that global is nil.
            s.Globals["CurrentQuestState"] = (Func<string, string>)(q => DialogueLua.GetQuestField(q, "State").asString);
            s.Globals["CurrentQuestEntryState"] = (Func<string, int, string>)((q, n) => DialogueLua.GetQuestField(q, "Entry " + n + " State").asString);
            s.Globals["SetQuestState"] = (Action<string, string>)((q, st) => QuestLog.SetQuestState(q, QuestLog.StringToState(st)));
            s.Globals["SetQuestEntryState"] = (Action<string, int, string>)((q, n, st) => QuestLog.SetQuestEntryState(q, n, QuestLog.StringToState(st)));
        }

        public static Result Run(string luaCode)
        {
            if (string.IsNullOrWhiteSpace(luaCode)) return new Result(DynValue.Nil);
            DialogueManager.EnsureInitialized();
            try { return new Result(Environment.DoString(luaCode)); }
            catch (InterpreterException e) { Debug.LogWarning("Dialogue System: Lua code '" + luaCode + "' threw: " + e.DecoratedMessage); }
            return new Result(DynValue.Nil);
        }

        internal static bool IsTrue(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return true;
            DialogueManager.EnsureInitialized();
            try { return Environment.DoString("return (" + condition + ")").CastToBool(); }
            catch (InterpreterException e) { Debug.LogWarning("Dialogue System: condition '" + condition + "' threw: " + e.DecoratedMessage); }
            return false;
        }

        internal static DynValue ToLua(object value)
        {
            if (value == null) return DynValue.Nil;
            if (value is bool b) return DynValue.NewBoolean(b);
            if (value is string s) return DynValue.NewString(s);
            if (value is int || value is float || value is double || value is long || value is short || value is byte || value is decimal)
                return DynValue.NewNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (value is Enum) return DynValue.NewNumber(Convert.ToInt32(value));
            return DynValue.NewString(value.ToString());
        }

        internal static DynValue FieldToLua(Field field)
        {
            if (field.type == FieldType.Boolean) return DynValue.NewBoolean(string.Equals(field.value, "true", StringComparison.OrdinalIgnoreCase));
            if (field.type == FieldType.Number)
            {
                double d;
                return DynValue.NewNumber(double.TryParse(field.value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0);
            }
            return DynValue.NewString(field.value ?? string.Empty);
        }

        // The Lua state from a database's initial values.
        internal static void InitFromDatabase(DialogueDatabase database)
        {
            Clear();
            if (database == null) return;
            Table variables = Table("Variable");
            foreach (Variable v in database.variables)
            {
                Field f = Field.Lookup(v.fields, "Initial Value");
                variables.Set(DialogueLua.StringToTableIndex(v.Name), f != null ? FieldToLua(f) : DynValue.Nil);
            }
            AddAssets(Table("Actor"), database.actors);
            AddAssets(Table("Item"), database.items);
        }

        private static void AddAssets<T>(Table table, List<T> assets) where T : Asset
        {
            foreach (T asset in assets)
            {
                Table record = new Table(Environment);
                foreach (Field f in asset.fields) record.Set(DialogueLua.StringToTableIndex(f.title), FieldToLua(f));
                table.Set(DialogueLua.StringToTableIndex(asset.Name), DynValue.NewTable(record));
            }
        }

        // The saved game: the Variable, Actor and Item (= Quest) tables as JSON.
        internal static string SaveState()
        {
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (string name in new[] { "Variable", "Actor", "Item" })
                    {
                        w.WritePropertyName(name);
                        WriteTable(w, Table(name));
                    }
                    w.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void WriteTable(Utf8JsonWriter w, Table table)
        {
            w.WriteStartObject();
            foreach (TablePair pair in table.Pairs)
            {
                DynValue v = pair.Value;
                if (v.Type != DataType.Boolean && v.Type != DataType.Number && v.Type != DataType.String && v.Type != DataType.Table) continue;
                w.WritePropertyName(pair.Key.CastToString());
                if (v.Type == DataType.Boolean) w.WriteBooleanValue(v.Boolean);
                else if (v.Type == DataType.Number) w.WriteNumberValue(v.Number);
                else if (v.Type == DataType.String) w.WriteStringValue(v.String);
                else WriteTable(w, v.Table);
            }
            w.WriteEndObject();
        }

        internal static void LoadState(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                foreach (JsonProperty table in doc.RootElement.EnumerateObject())
                {
                    if (table.Value.ValueKind == JsonValueKind.Object) ReadTable(Table(table.Name), table.Value);
                }
            }
        }

        private static void ReadTable(Table table, JsonElement e)
        {
            foreach (JsonProperty p in e.EnumerateObject())
            {
                if (p.Value.ValueKind == JsonValueKind.Object)
                {
                    DynValue sub = table.Get(p.Name);
                    if (sub.Type != DataType.Table) { sub = DynValue.NewTable(Environment); table.Set(p.Name, sub); }
                    ReadTable(sub.Table, p.Value);
                }
                else table.Set(p.Name, JsonToLua(p.Value));
            }
        }

        internal static DynValue JsonToLua(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.True: return DynValue.NewBoolean(true);
                case JsonValueKind.False: return DynValue.NewBoolean(false);
                case JsonValueKind.Number: return DynValue.NewNumber(e.GetDouble());
                case JsonValueKind.String: return DynValue.NewString(e.GetString());
                default: return DynValue.Nil;
            }
        }
    }

    public static class DialogueLua
    {
        // Table keys as the Dialogue System makes them: spaces and dashes become underscores.
        internal static string StringToTableIndex(string s)
        {
            return string.IsNullOrEmpty(s) ? string.Empty : s.Replace(' ', '_').Replace('-', '_');
        }

        private static Lua.Result GetTableField(string tableName, string element, string field)
        {
            DialogueManager.EnsureInitialized();
            DynValue record = Lua.Table(tableName).Get(StringToTableIndex(element));
            if (record.Type != DataType.Table) return new Lua.Result(DynValue.Nil);
            return new Lua.Result(record.Table.Get(StringToTableIndex(field)));
        }

        private static void SetTableField(string tableName, string element, string field, object value)
        {
            DialogueManager.EnsureInitialized();
            Table table = Lua.Table(tableName);
            string key = StringToTableIndex(element);
            DynValue record = table.Get(key);
            if (record.Type != DataType.Table) { record = DynValue.NewTable(Lua.Environment); table.Set(key, record); }
            record.Table.Set(StringToTableIndex(field), Lua.ToLua(value));
        }

        public static Lua.Result GetVariable(string variable)
        {
            DialogueManager.EnsureInitialized();
            return new Lua.Result(Lua.Table("Variable").Get(StringToTableIndex(variable)));
        }

        public static void SetVariable(string variable, object value)
        {
            DialogueManager.EnsureInitialized();
            Lua.Table("Variable").Set(StringToTableIndex(variable), Lua.ToLua(value));
        }

        public static Lua.Result GetActorField(string actor, string field) { return GetTableField("Actor", actor, field); }
        public static void SetActorField(string actor, string field, object value) { SetTableField("Actor", actor, field, value); }
        public static Lua.Result GetItemField(string item, string field) { return GetTableField("Item", item, field); }
        public static void SetItemField(string item, string field, object value) { SetTableField("Item", item, field, value); }
        internal static Lua.Result GetQuestField(string quest, string field) { return GetTableField("Item", quest, field); }
        internal static void SetQuestField(string quest, string field, object value) { SetTableField("Item", quest, field, value); }
    }

    [Flags]
    public enum QuestState
    {
        Unassigned = 1,
        Active = 2,
        Success = 4,
        Failure = 8,
        Abandoned = 16,
        Grantable = 32,
        ReturnToNPC = 64
    }

    // Quest states live in Lua as Quest[name].State and Quest[name].Entry_N_State strings.
    public static class QuestLog
    {
        internal static string StateToString(QuestState state)
        {
            switch (state)
            {
                case QuestState.Active: return "active";
                case QuestState.Success: return "success";
                case QuestState.Failure: return "failure";
                case QuestState.Abandoned: return "abandoned";
                case QuestState.Grantable: return "grantable";
                case QuestState.ReturnToNPC: return "returnToNPC";
                default: return "unassigned";
            }
        }

        internal static QuestState StringToState(string s)
        {
            switch ((s ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "active": return QuestState.Active;
                case "success": case "done": return QuestState.Success;
                case "failure": return QuestState.Failure;
                case "abandoned": return QuestState.Abandoned;
                case "grantable": return QuestState.Grantable;
                case "returntonpc": return QuestState.ReturnToNPC;
                default: return QuestState.Unassigned;
            }
        }

        public static QuestState GetQuestState(string questName)
        {
            return StringToState(DialogueLua.GetQuestField(questName, "State").asString);
        }

        public static void SetQuestState(string questName, QuestState state)
        {
            DialogueLua.SetQuestField(questName, "State", StateToString(state));
        }

        public static int GetQuestEntryCount(string questName)
        {
            return DialogueLua.GetQuestField(questName, "Entry Count").asInt;
        }

        public static QuestState GetQuestEntryState(string questName, int entryNumber)
        {
            return StringToState(DialogueLua.GetQuestField(questName, "Entry " + entryNumber + " State").asString);
        }

        public static void SetQuestEntryState(string questName, int entryNumber, QuestState state)
        {
            DialogueLua.SetQuestField(questName, "Entry " + entryNumber + " State", StateToString(state));
        }
    }
}
