/*
 * Backend reply to a contract offer: whether it was accepted, plus a message.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class ContractOfferResponse
{
    [JsonProperty("accepted")]
    public bool Accepted { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; } = "";
}
