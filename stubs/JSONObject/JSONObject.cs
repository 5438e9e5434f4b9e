// Stand-in for the JSONObject library (the JSON tree the game's saves and configs use). Parsing is done by
// System.Text.Json; ToString writes valid JSON (numbers in invariant culture, strings escaped) that Create
// reads back. As in the library, Add turns the node into an array and AddField into an object.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    string number;   // the JSON text of a NUMBER
    bool b;

    public JSONObject() { }

    public JSONObject(Type t) { type = t; }

    public static JSONObject obj { get { return new JSONObject(Type.OBJECT); } }

    public static JSONObject CreateStringObject(string val) { return new JSONObject(Type.STRING) { str = val }; }

    static JSONObject Number(string text) { return new JSONObject(Type.NUMBER) { number = text }; }

    static JSONObject Number(float val)
    {
        // JSON has no NaN/Infinity: such a value is kept as its text, which float.Parse reads back.
        if (float.IsNaN(val) || float.IsInfinity(val)) return CreateStringObject(val.ToString(CultureInfo.InvariantCulture));
        return Number(val.ToString("R", CultureInfo.InvariantCulture));
    }

    static JSONObject Bool(bool val) { return new JSONObject(Type.BOOL) { b = val }; }

    /// <summary>Parses JSON text; null or blank text gives a NULL node; malformed text throws.</summary>
    public static JSONObject Create(string val)
    {
        if (string.IsNullOrWhiteSpace(val)) return new JSONObject();
        using (var doc = JsonDocument.Parse(val, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            return From(doc.RootElement);
    }

    static JSONObject From(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var o = new JSONObject(Type.OBJECT);
                foreach (var p in e.EnumerateObject()) { o.keys.Add(p.Name); o.list.Add(From(p.Value)); }
                return o;
            case JsonValueKind.Array:
                var a = new JSONObject(Type.ARRAY);
                foreach (var x in e.EnumerateArray()) a.list.Add(From(x));
                return a;
            case JsonValueKind.String: return CreateStringObject(e.GetString());
            case JsonValueKind.Number: return Number(e.GetRawText());
            case JsonValueKind.True: return Bool(true);
            case JsonValueKind.False: return Bool(false);
            default: return new JSONObject();
        }
    }

    public int Count { get { return list.Count; } }

    public JSONObject this[int index] { get { return index >= 0 && index < list.Count ? list[index] : null; } }

    public JSONObject this[string key]
    {
        get
        {
            if (type != Type.OBJECT) return null;
            int index = keys.IndexOf(key);
            return index < 0 ? null : list[index];
        }
    }

    public void Add(JSONObject val)
    {
        if (val == null) return;
        type = Type.ARRAY;
        list.Add(val);
    }

    public void Add(int val) { Add(Number(val.ToString(CultureInfo.InvariantCulture))); }

    public void AddField(string name, JSONObject val)
    {
        if (val == null) return;
        if (type != Type.OBJECT)
        {
            keys.Clear();
            if (type == Type.ARRAY)
                for (int i = 0; i < list.Count; i++) keys.Add(i.ToString(CultureInfo.InvariantCulture));
            else
                list.Clear();
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(val);
    }

    public void AddField(string name, string val) { AddField(name, CreateStringObject(val)); }
    public void AddField(string name, int val) { AddField(name, Number(val.ToString(CultureInfo.InvariantCulture))); }
    public void AddField(string name, long val) { AddField(name, Number(val.ToString(CultureInfo.InvariantCulture))); }
    public void AddField(string name, float val) { AddField(name, Number(val)); }
    public void AddField(string name, bool val) { AddField(name, Bool(val)); }

    void SetField(string name, JSONObject val)
    {
        int index = keys.IndexOf(name);
        if (index < 0) AddField(name, val); else list[index] = val;
    }

    bool IsContainer { get { return type == Type.OBJECT || type == Type.ARRAY; } }

    /// <summary>Merges other into this node: fields of other win; nested objects are merged.</summary>
    public void Merge(JSONObject other)
    {
        if (other == null) return;
        if (type == Type.NULL)
        {
            type = other.type;
            list.AddRange(other.list);
            keys.AddRange(other.keys);
            str = other.str;
            number = other.number;
            b = other.b;
        }
        else if (type == Type.OBJECT && other.type == Type.OBJECT)
        {
            for (int i = 0; i < other.list.Count; i++)
            {
                var mine = this[other.keys[i]];
                if (mine != null && mine.IsContainer && other.list[i].IsContainer) mine.Merge(other.list[i]);
                else SetField(other.keys[i], other.list[i]);
            }
        }
        else if (type == Type.ARRAY && other.type == Type.ARRAY && other.Count <= Count)
        {
            // Reached only when other has no more elements than this array. A longer other is
            // skipped silently here, while the library logs an error for it.
            for (int i = 0; i < other.list.Count; i++)
            {
                if (list[i].type != other.list[i].type) continue;
                if (list[i].IsContainer) list[i].Merge(other.list[i]); else list[i] = other.list[i];
            }
        }
    }

    public override string ToString()
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    void Write(Utf8JsonWriter w)
    {
        switch (type)
        {
            case Type.OBJECT:
                w.WriteStartObject();
                for (int i = 0; i < list.Count; i++) { w.WritePropertyName(keys[i]); list[i].Write(w); }
                w.WriteEndObject();
                break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (var x in list) x.Write(w);
                w.WriteEndArray();
                break;
            case Type.STRING: w.WriteStringValue(str ?? ""); break;
            case Type.NUMBER: w.WriteRawValue(number); break;
            case Type.BOOL: w.WriteBooleanValue(b); break;
            default: w.WriteNullValue(); break;
        }
    }
}
