/*
 * Wraps each backend JSON reply: an ok flag, a typed data payload, an error string and an optional
 * request id.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class BackendEnvelope<T>
{
    [JsonProperty("ok")]
    public bool Ok { get; set; }

    [JsonProperty("data")]
    public T? Data { get; set; }

    [JsonProperty("error")]
    public string Error { get; set; } = string.Empty;

    [JsonProperty("requestId")]
    public string? RequestId { get; set; }
}
