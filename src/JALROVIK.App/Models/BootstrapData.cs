/*
 * Deserialises the backend's bootstrap payload into nested login and menu state. Every nested
 * object and list is created in its initializer, so a key missing from the JSON leaves an empty
 * value rather than null.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class BootstrapData
{
    [JsonProperty("auth")]
    public AuthState Auth { get; set; } = new();

    [JsonProperty("menu")]
    public MenuState Menu { get; set; } = new();
}

public sealed class AuthState
{
    [JsonProperty("loggedIn")]
    public bool LoggedIn { get; set; }

    [JsonProperty("username")]
    public string Username { get; set; } = string.Empty;
}

public sealed class MenuState
{
    [JsonProperty("hasLocalSave")]
    public bool HasLocalSave { get; set; }

    [JsonProperty("cloudSaveCount")]
    public int CloudSaveCount { get; set; }

    [JsonProperty("cloudSaves")]
    public List<CloudSaveItem> CloudSaves { get; set; } = new();
}

public sealed class CloudSaveItem
{
    [JsonProperty("saveName")]
    public string SaveName { get; set; } = string.Empty;

    [JsonProperty("updatedAt")]
    public string UpdatedAt { get; set; } = string.Empty;

    /// <summary>
    /// Shows the bare save name when UpdatedAt is blank or whitespace; otherwise appends the
    /// timestamp in parentheses, so a name "Career" with timestamp "x" shows as "Career (x)".
    /// </summary>
    public override string ToString()
        => string.IsNullOrWhiteSpace(UpdatedAt)
            ? SaveName
            : $"{SaveName} ({UpdatedAt})";
}
