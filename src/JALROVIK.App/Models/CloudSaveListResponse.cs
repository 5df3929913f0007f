/*
 * Deserialises the cloud save list reply: a login flag plus the saves, defaulting to an empty
 * list.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class CloudSaveListResponse
{
    [JsonProperty("loggedIn")]
    public bool LoggedIn { get; set; }

    [JsonProperty("saves")]
    public List<CloudSaveItem> Saves { get; set; } = new();
}
