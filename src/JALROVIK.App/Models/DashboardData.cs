/*
 * Maps the dashboard JSON: DashboardResponse wraps one DashboardData, which groups club finances,
 * league standing, the next fixture, the unread inbox count and the current date. Each nested
 * summary is created in its initializer, so reading Dashboard.Fixture.Opponent gives an empty
 * string, not a null reference, when the key is absent.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class DashboardResponse
{
    [JsonProperty("dashboard")]
    public DashboardData Dashboard { get; set; } = new();
}

public sealed class DashboardData
{
    [JsonProperty("club")]
    public ClubSummary Club { get; set; } = new();

    [JsonProperty("league")]
    public LeagueSummary League { get; set; } = new();

    [JsonProperty("fixture")]
    public FixtureSummary Fixture { get; set; } = new();

    [JsonProperty("inbox")]
    public InboxSummary Inbox { get; set; } = new();

    /// <summary>
    /// Kept as the string the backend sends; it is not parsed into a date type here.
    /// </summary>
    [JsonProperty("currentDate")]
    public string CurrentDate { get; set; } = string.Empty;
}

public sealed class ClubSummary
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("country")]
    public string Country { get; set; } = string.Empty;

    [JsonProperty("stadium")]
    public string Stadium { get; set; } = string.Empty;

    /// <summary>
    /// Money is long so large budgets fit. Numbers.Money formats it, prefixing the symbol that
    /// SessionState copies from CurrencySymbol.
    /// </summary>
    [JsonProperty("budget")]
    public long Budget { get; set; }

    [JsonProperty("transferBudget")]
    public long TransferBudget { get; set; }

    // Weekly wage bill — drives the dashboard wage stat and the board-confidence cost.
    [JsonProperty("weeklyWages")]
    public long WeeklyWages { get; set; }

    // Currency symbol from the backend — replaces the hardcoded "£" in every
    // financial display so foreign-country saves show the right symbol.
    [JsonProperty("currencySymbol")]
    public string CurrencySymbol { get; set; } = "£";
}

public sealed class LeagueSummary
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("season")]
    public string Season { get; set; } = string.Empty;

    [JsonProperty("position")]
    public int Position { get; set; }

    [JsonProperty("clubCount")]
    public int ClubCount { get; set; }

    /// <summary>
    /// Week and TotalWeeks are independent ints; nothing here keeps Week within TotalWeeks.
    /// </summary>
    [JsonProperty("week")]
    public int Week { get; set; }

    [JsonProperty("totalWeeks")]
    public int TotalWeeks { get; set; }
}

public sealed class FixtureSummary
{
    /// <summary>
    /// When this is false, the other fixture strings keep their empty defaults unless the backend
    /// still sends values.
    /// </summary>
    [JsonProperty("hasFixture")]
    public bool HasFixture { get; set; }

    [JsonProperty("competition")]
    public string Competition { get; set; } = string.Empty;

    [JsonProperty("opponent")]
    public string Opponent { get; set; } = string.Empty;

    [JsonProperty("venue")]
    public string Venue { get; set; } = string.Empty;

    [JsonProperty("stage")]
    public string Stage { get; set; } = string.Empty;
}

public sealed class InboxSummary
{
    [JsonProperty("unread")]
    public int Unread { get; set; }
}
