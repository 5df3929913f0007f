namespace JALROVIK.App.Models;

using Newtonsoft.Json;

/// <summary>
/// SelectedCount comes from the backend and is not counted from Players' Selected flags.
/// </summary>
public sealed class SquadResponse
{
    [JsonProperty("clubName")]
    public string ClubName { get; set; } = string.Empty;

    [JsonProperty("selectedCount")]
    public int SelectedCount { get; set; }

    [JsonProperty("formation")]
    public string Formation { get; set; } = string.Empty;

    [JsonProperty("formationSlots")]
    public List<string> FormationSlots { get; set; } = new();

    [JsonProperty("missingSlots")]
    public List<string> MissingSlots { get; set; } = new();

    [JsonProperty("outOfPosition")]
    public List<string> OutOfPosition { get; set; } = new();

    [JsonProperty("players")]
    public List<SquadPlayerItem> Players { get; set; } = new();
}

public sealed class SquadPlayerItem
{
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("position")]
    public string Position { get; set; } = string.Empty;

    [JsonProperty("overall")]
    public int Overall { get; set; }

    [JsonProperty("available")]
    public bool Available { get; set; }

    [JsonProperty("selected")]
    public bool Selected { get; set; }

    [JsonProperty("unavailableReason")]
    public string UnavailableReason { get; set; } = string.Empty;

    [JsonProperty("age")]
    public int Age { get; set; }

    [JsonProperty("form")]
    public int Form { get; set; }

    [JsonProperty("goals")]
    public int Goals { get; set; }

    [JsonProperty("assists")]
    public int Assists { get; set; }

    [JsonProperty("cleanSheets")]
    public int CleanSheets { get; set; }

    [JsonProperty("appearances")]
    public int Appearances { get; set; }

    [JsonProperty("yellowCards")]
    public int YellowCards { get; set; }

    [JsonProperty("redCards")]
    public int RedCards { get; set; }

    /// <summary>
    /// Wage and Value are int, unlike the long money fields on ClubSummary.
    /// </summary>
    [JsonProperty("wage")]
    public int Wage { get; set; }

    [JsonProperty("contractYears")]
    public int ContractYears { get; set; }

    [JsonProperty("value")]
    public int Value { get; set; }

    [JsonProperty("potential")]
    public int Potential { get; set; }

    [JsonProperty("positionGroup")]
    public string PositionGroup { get; set; } = string.Empty;

    [JsonProperty("slot")]
    public string Slot { get; set; } = string.Empty;

    [JsonProperty("fit")]
    public string Fit { get; set; } = string.Empty;

    [JsonProperty("morale")]
    public string Morale { get; set; } = string.Empty;

    /// <summary>
    /// A string kept apart from the numeric ContractYears, so nothing here keeps the two in step.
    /// </summary>
    [JsonProperty("contractExpirySeason")]
    public string ContractExpirySeason { get; set; } = string.Empty;

    [JsonProperty("awards")]
    public List<string> Awards { get; set; } = new();

    [JsonProperty("transferListed")]
    public bool TransferListed { get; set; }

    [JsonProperty("loanListed")]
    public bool LoanListed { get; set; }

    [JsonProperty("careerGoals")]
    public int CareerGoals { get; set; }

    [JsonProperty("careerAppearances")]
    public int CareerAppearances { get; set; }

    [JsonProperty("careerAssists")]
    public int CareerAssists { get; set; }

    [JsonProperty("careerCleanSheets")]
    public int CareerCleanSheets { get; set; }

    /// <summary>
    /// Available wins outright; otherwise the reason is shown, and a blank reason falls back to
    /// "Unavailable".
    /// </summary>
    public string StatusLabel
    {
        get
        {
            if (!Available)
                return string.IsNullOrWhiteSpace(UnavailableReason) ? "Unavailable" : UnavailableReason;

            return "Available";
        }
    }

    /// <summary>
    /// Starts with ", " so Summary can append it directly; only null or empty is skipped, so a
    /// whitespace morale still shows.
    /// </summary>
    public string MoraleLabel => !string.IsNullOrEmpty(Morale) ? $", morale: {Morale}" : "";

    /// <summary>
    /// Example: "Name, ST, overall 70, age 24, Available, morale: Good".
    /// </summary>
    public string Summary
        => $"{Name}, {Position}, overall {Overall}, age {Age}, {StatusLabel}{MoraleLabel}";
}
