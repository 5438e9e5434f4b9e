/*
 * Exercises the Big library's BigDouble, which keeps a value as a numerator and a base-10
 * exponent, and BigString's short display. The tests cover arithmetic past the double range, exact
 * sums of whole numbers, Pow, Max, RoundSmall, ordering and equality. They also check that
 * ToString writes text Parse reads back to an equal value.
 */
using Big;
using Xunit;

public class BigDoubleTests
{
    [Fact]
    public void ArithmeticKeepsWholeNumbersExactAndGoesPastTheDoubleRange()
    {
        Assert.Equal(new BigDouble(-2), (BigDouble)5 + 3 - 10);
        Assert.Equal(new BigDouble(18000), BigDouble.Parse("6000") * 3);
        Assert.Equal(new BigDouble(2), (BigDouble)7 / 3.5);
        // 1E+400 is beyond the largest double, about 1.8E+308, so the product exists only in
        // numerator-and-exponent form.
        Assert.Equal(BigDouble.Parse("1E+400"), BigDouble.Parse("1E+300") * BigDouble.Parse("1E+100"));
        Assert.Equal(BigDouble.Parse("3E+350"), BigDouble.Parse("1E+350") + BigDouble.Parse("2E+350"));
        // Adding 1 to 1E+400 changes nothing the numerator can hold.
        Assert.Equal(BigDouble.Parse("1E+400"), BigDouble.Parse("1E+400") + 1);
        // create takes a numerator and an exponent: 1 and 12 give 1e12.
        Assert.Equal(new BigDouble(1e12), BigDouble.create(1, 12));

        BigDouble value = BigDouble.Parse("4.5E+1000");
        Assert.Equal(4.5, value.numerator);
        Assert.Equal(1000L, value.exponent);
    }

    [Fact]
    public void WholeNumberSumsStayExact()
    {
        BigDouble gems = 150;
        // The running total goes 130, 80, 230, 200, 150, 100, 50, and no step may leave a fraction
        // behind.
        foreach (BigDouble change in new BigDouble[] { -20, -50, 150, -30, -50, -50, -50 }) gems += change;
        Assert.Equal(new BigDouble(50), gems);
        Assert.True(gems >= 50);
        Assert.Equal("50", gems.ToString());
    }

    [Fact]
    public void PowMaxAndRoundSmall()
    {
        Assert.Equal(new BigDouble(1000), BigDouble.Pow(10, 3));
        Assert.Equal(BigDouble.Parse("1E+600"), BigDouble.Pow(BigDouble.Parse("1E+300"), 2));
        // The square root of 4E+1000 is 2E+500; the numerator (to nine places) and the exponent
        // are checked separately.
        Assert.Equal(2.0, BigDouble.Pow(BigDouble.Parse("4E+1000"), 0.5).numerator, 9);
        Assert.Equal(500L, BigDouble.Pow(BigDouble.Parse("4E+1000"), 0.5).exponent);
        Assert.Equal(new BigDouble(10), BigDouble.Max(10, 3));
        // RoundSmall rounds 1234.56 to 1235 and, with an argument of 200, rounds 2.5 up to 3. The
        // same argument leaves a value with exponent 300 unchanged.
        Assert.Equal(new BigDouble(1235), BigDouble.Parse("1234.56").RoundSmall());
        Assert.Equal(new BigDouble(3), new BigDouble(2.5).RoundSmall(200));
        Assert.Equal(BigDouble.Parse("1.23456789E+300"), BigDouble.Parse("1.23456789E+300").RoundSmall(200));
    }

    [Fact]
    public void ComparesBySignThenSize()
    {
        Assert.True(BigDouble.Parse("1E+400") > BigDouble.Parse("9E+399"));
        Assert.True(BigDouble.Parse("-1E+400") < -5);
        Assert.True((BigDouble)0 < BigDouble.Parse("1E-5"));
        Assert.True((BigDouble)20 >= 20);
        Assert.True((BigDouble)19.5 <= 20);
        // Equal values written in different forms compare equal and give the same hash code.
        Assert.Equal(new BigDouble(6000), BigDouble.Parse("6.0E+03"));
        Assert.Equal(new BigDouble(6000).GetHashCode(), BigDouble.Parse("6000").GetHashCode());
        Assert.NotEqual(new BigDouble(6000), new BigDouble(6001));
    }

    [Theory]
    [InlineData("0", "0")]
    [InlineData("5", "5")]
    [InlineData("6000", "6000")]
    [InlineData("2.10E+07", "21000000")]
    [InlineData("8.88E+20", "8.88E+20")]
    [InlineData("1.5E+400", "1.5E+400")]
    [InlineData("-3.25", "-3.25")]
    [InlineData("0.6", "0.6")]
    public void ParseReadsTableCellsAndToStringWritesWhatParseReadsBack(string cell, string written)
    {
        // Whole values up to 21000000 are written out in full and larger ones in E-notation, with
        // no trailing zeros; the second assert reads each written text back.
        BigDouble value = BigDouble.Parse(cell);
        Assert.Equal(written, value.ToString());
        Assert.Equal(value, BigDouble.Parse(value.ToString()));
    }

    [Fact]
    public void ComputedValuesSurviveToStringAndParse()
    {
        BigDouble value = 3;
        // 3 × 1.37^3000 is about 10^410, so the loop crosses the double range and every step must
        // survive a round trip.
        for (int i = 0; i < 3000; i++)
        {
            value = value * 1.37;
            Assert.Equal(value, BigDouble.Parse(value.ToString()));
        }
        Assert.True(value.exponent > 400);
    }

    [Fact]
    public void BigStringShowsShortSuffixes()
    {
        // Values below 1000 get no suffix. K, M and B mark thousands, millions and billions with
        // up to the given number of decimals and no trailing zeros, and 1e15 takes aa.
        Assert.Equal("999", BigString.ToString(999));
        Assert.Equal("2.5", BigString.ToString(2.5, 2));
        Assert.Equal("1.23K", BigString.ToString(1234, 2));
        Assert.Equal("1.234K", BigString.ToString(1234, 3));
        Assert.Equal("21M", BigString.ToString(BigDouble.Parse("2.10E+07"), 2));
        Assert.Equal("-4.5B", BigString.ToString(-4.5e9, 2));
        Assert.Equal("1aa", BigString.ToString(1e15, 2));
    }
}
