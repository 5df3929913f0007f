/*
 * Maps the club hub JSON into two parts: the club's identity (name, country, stadium, ticket
 * price) and a summary of club records. Each record holder's name and figure are separate
 * properties, such as RecordTopScorer with RecordTopScorerGoals, so the two must be read together.
 * A key absent from the JSON leaves strings empty and counts at zero.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class ClubHubResponse
{
    [JsonProperty("club")]
    public ClubHubClub Club { get; set; } = new();

    [JsonProperty("summary")]
    public ClubHubSummary Summary { get; set; } = new();
}

public sealed class ClubHubClub
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("country")]
    public string Country { get; set; } = string.Empty;

    [JsonProperty("stadium")]
    public string Stadium { get; set; } = string.Empty;

    [JsonProperty("ticketPrice")]
    public int TicketPrice { get; set; }
}

public sealed class ClubHubSummary
{
    [JsonProperty("trophyCount")]
    public int TrophyCount { get; set; }

    [JsonProperty("recordTopScorer")]
    public string RecordTopScorer { get; set; } = string.Empty;

    [JsonProperty("recordTopScorerGoals")]
    public int RecordTopScorerGoals { get; set; }

    [JsonProperty("mostAppearancesPlayer")]
    public string MostAppearancesPlayer { get; set; } = string.Empty;

    [JsonProperty("mostAppearances")]
    public int MostAppearances { get; set; }

    /// <summary>
    /// Held as a plain int with no range check; an absent key leaves it at 0, which the code does
    /// not tell apart from a real value.
    /// </summary>
    [JsonProperty("highestLeagueFinish")]
    public int HighestLeagueFinish { get; set; }

    [JsonProperty("longestWinningStreak")]
    public int LongestWinningStreak { get; set; }

    [JsonProperty("longestUnbeatenStreak")]
    public int LongestUnbeatenStreak { get; set; }

    [JsonProperty("seasonTopScorer")]
    public string SeasonTopScorer { get; set; } = string.Empty;

    [JsonProperty("seasonTopScorerGoals")]
    public int SeasonTopScorerGoals { get; set; }
}
