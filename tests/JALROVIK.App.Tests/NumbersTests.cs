/*
 * Pins the text forms from Numbers. Money puts the symbol first, even before a minus sign, and
 * groups thousands with commas. The spoken forms name thousand, million or billion with at most
 * one decimal (1,840,000 gives 1.8 million) and keep 9999 as plain digits. They turn £, € and $
 * into words, say zero as "no", and leave kr as written.
 */
using JALROVIK.App.Services;
using Xunit;

namespace JALROVIK.App.Tests;

public sealed class NumbersTests
{
    [Fact]
    public void Money_groups_thousands_after_the_symbol()
    {
        Assert.Equal("€1,234,567", Numbers.Money(1_234_567, "€"));
        Assert.Equal("$-500", Numbers.Money(-500, "$"));
    }

    [Theory]
    [InlineData(0, "£", "no pounds")]
    [InlineData(5_000_000_000, "£", "5 billion pounds")]
    [InlineData(-1_800_000, "€", "minus 1.8 million euros")]
    [InlineData(500_000, "$", "500 thousand dollars")]
    [InlineData(9_999, "kr", "9999 kr")]
    public void SpokenMoney_says_the_amount_and_the_currency_in_words(long amount, string symbol, string spoken)
        => Assert.Equal(spoken, Numbers.SpokenMoney(amount, symbol));

    [Theory]
    [InlineData(12_000, "12 thousand")]
    [InlineData(1_840_000, "1.8 million")]
    [InlineData(-3_000_000_000, "minus 3 billion")]
    [InlineData(9_999, "9999")]
    public void Spoken_says_large_numbers_in_words(long value, string spoken)
        => Assert.Equal(spoken, Numbers.Spoken(value));
}
