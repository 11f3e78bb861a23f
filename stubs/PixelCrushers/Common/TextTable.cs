// Stand-in for Pixel Crushers Common's TextTable (PixelCrushers): named texts loaded from a JSON file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace PixelCrushers
{
    public class TextTableField
    {
        public int fieldID;
        public string fieldName;
        public string text;
    }

    public class TextTable : ScriptableObject
    {
        private readonly List<TextTableField> fields = new List<TextTableField>();

        public TextTableField GetField(int fieldID)
        {
            foreach (TextTableField f in fields) if (f.fieldID == fieldID) return f;
            return null;
        }

        public TextTableField GetField(string fieldName)
        {
            foreach (TextTableField f in fields) if (f.fieldName == fieldName) return f;
            return null;
        }

        public string GetFieldText(string fieldName)
        {
            TextTableField f = GetField(fieldName);
            if (f != null) return f.text;
            Debug.LogWarning("Text table " + name + " has no field '" + fieldName + "'");
            return fieldName;
        }

        // Loads a text table from a JSON object {"FieldName": "text", ...} (a path relative to Application.dataPath/Data,
        // or absolute); field IDs are 1, 2, ... in file order. The result is a PixelCrushers.Wrappers.TextTable, so it
        // fits fields of either type.
        public static TextTable Load(string file)
        {
            string path = Path.IsPathRooted(file) ? file : Path.Combine(Application.dataPath, "Data", file);
            TextTable table = CreateInstance<PixelCrushers.Wrappers.TextTable>();
            table.name = Path.GetFileNameWithoutExtension(path);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                int id = 0;
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    table.fields.Add(new TextTableField { fieldID = ++id, fieldName = p.Name, text = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ToString() });
            }
            return table;
        }
    }
}
