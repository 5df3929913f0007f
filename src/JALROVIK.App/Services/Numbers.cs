namespace JALROVIK.App.Services;
using System.Globalization;

/// <summary>Formatting helpers for bold FM-style numbers.</summary>
public static class Numbers
{
    // The club's currency symbol — set by SessionState from the backend, so every
    // budget, wage, fee and ticket figure shows the right money for the club's country.
    public static string DefaultSymbol { get; set; } = Pound;
    /// <summary>
    /// A const, so DefaultSymbol can use it as its initial value despite being declared first.
    /// </summary>
    private const string Pound = "£";

    public static string Money(long amount, string? symbol = null)
        => (string.IsNullOrEmpty(symbol) ? DefaultSymbol : symbol) + amount.ToString("N0", CultureInfo.InvariantCulture);

    // Spoken form of a money amount — "£5 billion", "€500 thousand" — for the TTS
    // narration, replacing the symbol so an engine never reads "£" aloud.
    public static string SpokenMoney(long amount, string? symbol = null)
    {
        var word = CurrencyWord(string.IsNullOrEmpty(symbol) ? DefaultSymbol : symbol!);
        // Zero is said as "no pounds" rather than "0 pounds".
        if (amount == 0) return "no " + word;
        var sign = amount < 0 ? "minus " : string.Empty;
        return sign + Magnitude(Math.Abs(amount)) + " " + word;
    }

    // Spoken form of a plain number — "5 billion", "1.8 million", "12 thousand" —
    // so a large figure in a matchday line is said in words.
    public static string Spoken(long value)
    {
        if (value < 0) return "minus " + Magnitude(Math.Abs(value));
        return Magnitude(value);
    }

    private static string Magnitude(long value)
    {
        // Example: 5,000,000,000 becomes "5 billion", and 1,800,000 becomes "1.8 million".
        if (value >= 1_000_000_000L) return Trim(value / 1_000_000_000.0) + " billion";
        if (value >= 1_000_000L) return Trim(value / 1_000_000.0) + " million";
        // Below 10,000 the digits are read as they are, so 9,999 stays "9999" and 12,345 becomes
        // "12.3 thousand".
        if (value >= 10_000L) return Trim(value / 1_000.0) + " thousand";
        return value.ToString(CultureInfo.InvariantCulture);
    }

    private static string Trim(double value)
    {
        var rounded = Math.Round(value, 1);
        // A whole result drops its ".0": 5.0 reads "5", not "5.0".
        return rounded == Math.Floor(rounded)
            ? ((long)rounded).ToString(CultureInfo.InvariantCulture)
            : rounded.ToString("0.#", CultureInfo.InvariantCulture);
    }

    private static string CurrencyWord(string symbol) => symbol switch
    {
        Pound => "pounds",
        "€" => "euros",
        "$" => "dollars",
        _ => symbol,
    };
}
