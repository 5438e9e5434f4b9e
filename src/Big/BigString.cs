/*
 * Short display of a BigDouble: below 1000 the number itself, above that thousands groups with a
 * suffix (K, M, B, T, then aa, ab, ... zz), then scientific notation; at most `digits` decimals,
 * cut rather than rounded, so a shown amount is never more than the real one.
 */
using System;
using System.Globalization;

namespace Big {
  public static class BigString {
    static readonly string[] SUFFIXES = { "", "K", "M", "B", "T" };

    public static string ToString(BigDouble value) {
      return ToString(value, 2);
    }

    public static string ToString(BigDouble value, int digits) {
      if (value.numerator < 0) return "-" + ToString(-value, digits);
      if (value.numerator == 0 || value.exponent < 0) return decimals(value.numerator * Math.Pow(10, value.exponent), digits);

      long group = value.exponent / 3;
      double shown = value.numerator * Math.Pow(10, value.exponent % 3);
      if (group < SUFFIXES.Length) return decimals(shown, digits) + SUFFIXES[group];

      long letters = group - SUFFIXES.Length;
      if (letters < 26 * 26) {
        return decimals(shown, digits) + (char)('a' + letters / 26) + (char)('a' + letters % 26);
      }
      return decimals(value.numerator, digits) + "e" + value.exponent.ToString(CultureInfo.InvariantCulture);
    }

    static string decimals(double value, int digits) {
      double factor = Math.Pow(10, digits);
      double cut = Math.Floor(value * factor + 1e-6) / factor;
      return cut.ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);
    }
  }
}
