/*
 * Reads typed fields of a JSONObject. A field that is missing, null or of a form that does not
 * parse gives the fallback. Numbers are read from JSON numbers and from numeric strings alike, as
 * the save writes some numbers as strings; saved BigDoubles are strings of BigDouble.ToString.
 */
using System;
using System.Globalization;
using Big;

public static class JSONExtracting {
    public static T asCustom<T>(this JSONObject j, string key, Func<JSONObject, T> parse, Func<T> fallback) {
        var field = j == null ? null : j[key];
        if (field == null || field.type == JSONObject.Type.NULL) {
            return fallback();
        }
        try {
            return parse(field);
        } catch (Exception) {
            return fallback();
        }
    }

    // The text of a string field, or the JSON text of a number or bool.
    static string text(JSONObject field) {
        return field.type == JSONObject.Type.STRING ? field.str : field.ToString();
    }

    // Whole numbers; a number written with a fraction or exponent ("5.0", "1E+06") is cut to one.
    static long integer(string s) {
        long value;
        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
            return value;
        }
        return checked((long)double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
    }

    public static bool asBool(this JSONObject j, string key, Func<bool> fallback) {
        return j.asCustom(key, f => bool.Parse(text(f)), fallback);
    }

    public static int asInt(this JSONObject j, string key, Func<int> fallback) {
        return j.asCustom(key, f => checked((int)integer(text(f))), fallback);
    }

    public static long asLong(this JSONObject j, string key, Func<long> fallback) {
        return j.asCustom(key, f => integer(text(f)), fallback);
    }

    public static float asFloat(this JSONObject j, string key, Func<float> fallback) {
        return j.asCustom(key, f => float.Parse(text(f), NumberStyles.Float, CultureInfo.InvariantCulture), fallback);
    }

    public static string asString(this JSONObject j, string key, Func<string> fallback) {
        return j.asCustom(key, f => f.type == JSONObject.Type.STRING ? f.str : fallback(), fallback);
    }

    public static BigDouble asBigDouble(this JSONObject j, string key, Func<BigDouble> fallback) {
        return j.asCustom(key, f => BigDouble.Parse(text(f)), fallback);
    }

    // The field if it has the given type, else an empty JSONObject of that type.
    public static JSONObject asJSONObject(this JSONObject j, string key, JSONObject.Type type) {
        return j.asCustom(key, f => f.type == type ? f : new JSONObject(type), () => new JSONObject(type));
    }
}
