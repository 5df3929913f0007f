namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class InboxResponse
{
    [JsonProperty("messages")]
    public List<InboxMessage> Messages { get; set; } = new();
}

/// <summary>
/// Metadata is the one field that stays null when the key is absent, so check it before looking up
/// "offer_id".
/// </summary>
public sealed class InboxMessage
{
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;

    [JsonProperty("subject")]
    public string Subject { get; set; } = string.Empty;

    [JsonProperty("body")]
    public string Body { get; set; } = string.Empty;

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;

    [JsonProperty("week")]
    public int Week { get; set; }

    [JsonProperty("season")]
    public int Season { get; set; }

    [JsonProperty("read")]
    public bool Read { get; set; }

    [JsonProperty("actionRequired")]
    public bool ActionRequired { get; set; }

    // Offers carry "offer_id" here.
    [JsonProperty("metadata")]
    public Dictionary<string, string>? Metadata { get; set; }
}
