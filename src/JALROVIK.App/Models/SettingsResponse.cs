namespace JALROVIK.App.Models;

using Newtonsoft.Json;

/// <summary>
/// Game and App start as new instances, so a reply missing either section still reads as empty or
/// zero values.
/// </summary>
public sealed class SettingsResponse
{
    [JsonProperty("game")]
    public SettingsGame Game { get; set; } = new();

    [JsonProperty("app")]
    public SettingsApp App { get; set; } = new();
}

public sealed class SettingsGame
{
    [JsonProperty("hasActiveGame")]
    public bool HasActiveGame { get; set; }

    [JsonProperty("clubName")]
    public string ClubName { get; set; } = string.Empty;

    [JsonProperty("country")]
    public string Country { get; set; } = string.Empty;

    [JsonProperty("season")]
    public int Season { get; set; }

    [JsonProperty("leagueTier")]
    public int LeagueTier { get; set; }

    [JsonProperty("weekNumber")]
    public int WeekNumber { get; set; }
}

public sealed class SettingsApp
{
    [JsonProperty("build")]
    public string Build { get; set; } = string.Empty;
}
