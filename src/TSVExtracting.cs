/*
 * Reads typed cells of a table row (or of a cell split into parts) with the invariant culture.
 * Any failure (no such column, empty cell, bad format) goes to the given fallback; toError makes a
 * fallback that fails loudly, naming the row.
 */
using System;
using System.Globalization;
using Big;

public static class TSVExtracting {
    public static T asCustom<T>(this string[] row, int index, Func<string, T> parse, Func<Exception, T> fallback) {
        try {
            return parse(row[index]);
        } catch (Exception e) {
            return fallback(e);
        }
    }

    public static int asInt(this string[] row, int index, Func<Exception, int> fallback) {
        return row.asCustom(index, s => int.Parse(s, CultureInfo.InvariantCulture), fallback);
    }

    public static long asLong(this string[] row, int index, Func<Exception, long> fallback) {
        return row.asCustom(index, s => long.Parse(s, CultureInfo.InvariantCulture), fallback);
    }

    public static float asFloat(this string[] row, int index, Func<Exception, float> fallback) {
        return row.asCustom(index, s => float.Parse(s, CultureInfo.InvariantCulture), fallback);
    }

    public static double asDouble(this string[] row, int index, Func<Exception, double> fallback) {
        return row.asCustom(index, s => double.Parse(s, CultureInfo.InvariantCulture), fallback);
    }

    public static string asString(this string[] row, int index, Func<Exception, string> fallback) {
        return row.asCustom(index, s => s, fallback);
    }

    public static BigDouble asBigDouble(this string[] row, int index, Func<Exception, BigDouble> fallback) {
        return row.asCustom(index, s => BigDouble.Parse(s), fallback);
    }

    public static Func<Exception, T> toError<T>(string[] row) {
        return e => {
            throw new FormatException("cannot parse [" + string.Join("|", row) + "]", e);
        };
    }
}
