/*
 * A number of any size: numerator × 10^exponent, numerator in [1,10) (0 for zero, negative for
 * negative values). While the exponent is below SMALL the value itself is also kept as a double,
 * and sums, products and comparisons use it, so whole numbers stay exact while a double holds them.
 * ToString writes a text that Parse reads back to the same value, past the double range too; small
 * whole numbers are written as plain digits.
 */
using System;
using System.Globalization;

namespace Big {
  public class BigDouble : IComparable<BigDouble>, IEquatable<BigDouble> {
    public double numerator;
    public long exponent;
    // numerator × 10^exponent as a double, set while |exponent| < SMALL.
    double value;

    // Beyond this difference of exponents the smaller addend no longer shows in a double.
    const long PRECISION = 17;
    // Operands below 10^SMALL are computed as plain doubles (value), so whole numbers stay exact.
    const long SMALL = 150;

    public BigDouble(double value) : this(value, 0) {
    }

    BigDouble(double numerator, long exponent) {
      this.numerator = numerator;
      this.exponent = exponent;
      normalize();
      if (Math.Abs(this.exponent) < SMALL) value = scale(numerator, exponent);
    }

    public static BigDouble create(double numerator, long exponent) {
      return new BigDouble(numerator, exponent);
    }

    void normalize() {
      if (numerator == 0 || double.IsNaN(numerator) || double.IsInfinity(numerator)) {
        exponent = 0;
        return;
      }
      long shift = (long)Math.Floor(Math.Log10(Math.Abs(numerator)));
      numerator = scale(numerator, -shift);
      exponent += shift;
      // Log10 may be off by one at exact powers of ten.
      while (Math.Abs(numerator) >= 10) {
        numerator /= 10;
        exponent++;
      }
      while (Math.Abs(numerator) < 1) {
        numerator *= 10;
        exponent--;
      }
    }

    // value × 10^power, in steps that stay inside the double range.
    static double scale(double value, long power) {
      while (power > 300) {
        value *= 1e300;
        power -= 300;
      }
      while (power < -300) {
        value /= 1e300;
        power += 300;
      }
      return power >= 0 ? value * Math.Pow(10, power) : value / Math.Pow(10, -power);
    }

    public static implicit operator BigDouble(double value) {
      return new BigDouble(value);
    }

    public static BigDouble operator -(BigDouble a) {
      return create(-a.numerator, a.exponent);
    }

    static bool small(BigDouble a, BigDouble b) {
      return Math.Abs(a.exponent) < SMALL && Math.Abs(b.exponent) < SMALL;
    }

    double toDouble() {
      return Math.Abs(exponent) < SMALL ? value : scale(numerator, exponent);
    }

    public static BigDouble operator +(BigDouble a, BigDouble b) {
      if (small(a, b)) return new BigDouble(a.toDouble() + b.toDouble());
      if (a.numerator == 0) return b;
      if (b.numerator == 0) return a;
      if (a.exponent < b.exponent) {
        var t = a;
        a = b;
        b = t;
      }
      if (a.exponent - b.exponent > PRECISION) return a;
      return create(a.numerator + scale(b.numerator, b.exponent - a.exponent), a.exponent);
    }

    public static BigDouble operator -(BigDouble a, BigDouble b) {
      return a + (-b);
    }

    public static BigDouble operator *(BigDouble a, BigDouble b) {
      if (small(a, b)) return new BigDouble(a.toDouble() * b.toDouble());
      return create(a.numerator * b.numerator, a.exponent + b.exponent);
    }

    public static BigDouble operator /(BigDouble a, BigDouble b) {
      if (small(a, b)) return new BigDouble(a.toDouble() / b.toDouble());
      return create(a.numerator / b.numerator, a.exponent - b.exponent);
    }

    public static BigDouble Pow(BigDouble value, double power) {
      if (value.numerator == 0) return power == 0 ? 1 : 0;
      double log = power * (Math.Log10(Math.Abs(value.numerator)) + value.exponent);
      if (Math.Abs(log) < 300 && Math.Abs(value.exponent) < 300) {
        return new BigDouble(Math.Pow(value.toDouble(), power));
      }
      long exp = (long)Math.Floor(log);
      return create(Math.Pow(10, log - exp), exp);
    }

    public static BigDouble Max(BigDouble a, BigDouble b) {
      return a >= b ? a : b;
    }

    // Rounds to a whole number while the exponent is below maxExponent; larger values are kept.
    public BigDouble RoundSmall(int maxExponent = 15) {
      if (exponent >= maxExponent || exponent >= 300) return this;
      return new BigDouble(Math.Round(toDouble(), MidpointRounding.AwayFromZero));
    }

    public int CompareTo(BigDouble other) {
      if (ReferenceEquals(other, null)) return 1;
      if (small(this, other)) return value.CompareTo(other.value);
      int sign = Math.Sign(numerator);
      int otherSign = Math.Sign(other.numerator);
      if (sign != otherSign) return sign.CompareTo(otherSign);
      if (exponent != other.exponent) return sign * exponent.CompareTo(other.exponent);
      return numerator.CompareTo(other.numerator);
    }

    public static bool operator <(BigDouble a, BigDouble b) {
      return a.CompareTo(b) < 0;
    }

    public static bool operator >(BigDouble a, BigDouble b) {
      return a.CompareTo(b) > 0;
    }

    public static bool operator <=(BigDouble a, BigDouble b) {
      return a.CompareTo(b) <= 0;
    }

    public static bool operator >=(BigDouble a, BigDouble b) {
      return a.CompareTo(b) >= 0;
    }

    public static bool operator ==(BigDouble a, BigDouble b) {
      if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
      return a.Equals(b);
    }

    public static bool operator !=(BigDouble a, BigDouble b) {
      return !(a == b);
    }

    public bool Equals(BigDouble other) {
      if (!ReferenceEquals(other, null) && small(this, other)) return value.Equals(other.value);
      return !ReferenceEquals(other, null) && numerator.Equals(other.numerator) && exponent == other.exponent;
    }

    public override bool Equals(object obj) {
      return Equals(obj as BigDouble);
    }

    public override int GetHashCode() {
      return small(this, this) ? value.GetHashCode() : HashCode.Combine(numerator, exponent);
    }

    // The double's shortest text while it holds the value ("5", "6000", "8.88E+20"), else "<numerator>E<exponent>".
    public override string ToString() {
      if (numerator == 0) return "0";
      if (small(this, this)) return value.ToString("R", CultureInfo.InvariantCulture);
      return numerator.ToString("R", CultureInfo.InvariantCulture) + "E" + (exponent >= 0 ? "+" : "") + exponent.ToString(CultureInfo.InvariantCulture);
    }

    // Reads plain numbers and scientific notation ("2.10E+07", "1.5E+400") with the invariant culture.
    public static BigDouble Parse(string s) {
      s = s.Trim();
      int e = s.IndexOfAny(new[] { 'E', 'e' });
      long exponent = e < 0 ? 0 : long.Parse(s.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
      if (Math.Abs(exponent) < SMALL) return new BigDouble(double.Parse(s, CultureInfo.InvariantCulture));
      return create(double.Parse(s.Substring(0, e), CultureInfo.InvariantCulture), exponent);
    }
  }
}
