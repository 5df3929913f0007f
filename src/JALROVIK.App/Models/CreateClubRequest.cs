/*
 * Defines the JSON shapes for starting a career. There are requests to found a new club or take
 * over an existing one, the dashboard returned on success, and catalogue replies listing data
 * packs, countries and clubs by division. Request strings default to empty except Country, which
 * is England unless set. List properties start as empty lists, so an absent key never leaves them
 * null.
 */
namespace JALROVIK.App.Models;

using Newtonsoft.Json;

public sealed class CreateClubRequest
{
    [JsonProperty("clubName")]
    public string ClubName { get; set; } = string.Empty;

    [JsonProperty("shortName")]
    public string ShortName { get; set; } = string.Empty;

    [JsonProperty("country")]
    public string Country { get; set; } = "England";

    [JsonProperty("stadiumName")]
    public string StadiumName { get; set; } = string.Empty;

    // Data pack to generate from: empty = the bundled default, "_real"/"_real_all" = real
    // data, anything else = a user pack id / shared path.
    [JsonProperty("packId")]
    public string PackId { get; set; } = string.Empty;
}

// Take charge of an EXISTING club (real or generated) instead of founding a new one.
public sealed class TakeOverClubRequest
{
    [JsonProperty("country")]
    public string Country { get; set; } = "England";

    [JsonProperty("clubName")]
    public string ClubName { get; set; } = string.Empty;

    /// <summary>
    /// Takes the same pack id values as CreateClubRequest.PackId, with empty meaning the bundled
    /// default.
    /// </summary>
    [JsonProperty("packId")]
    public string PackId { get; set; } = string.Empty;
}

/// <summary>
/// Carries only the new dashboard, in the same DashboardData shape that DashboardResponse wraps.
/// </summary>
public sealed class CreateClubResponse
{
    [JsonProperty("dashboard")]
    public DashboardData Dashboard { get; set; } = new();
}

public sealed class DataPacksResponse
{
    [JsonProperty("packs")]
    public List<DataPackInfo> Packs { get; set; } = new();

    /// <summary>
    /// Folder path for user packs, passed through as the backend sends it and not checked here.
    /// </summary>
    [JsonProperty("userPackFolder")]
    public string UserPackFolder { get; set; } = string.Empty;
}

public sealed class DataPackInfo
{
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;

    [JsonProperty("leagues")]
    public int Leagues { get; set; }

    [JsonProperty("countries")]
    public int Countries { get; set; }

    [JsonProperty("coverage")]
    public string Coverage { get; set; } = string.Empty;

    /// <summary>
    /// Set for packs that ship built in, as opposed to user-supplied packs.
    /// </summary>
    [JsonProperty("builtin")]
    public bool Builtin { get; set; }
}

public sealed class CountriesResponse
{
    [JsonProperty("countries")]
    public List<CountryChoice> Countries { get; set; } = new();
}

public sealed class CountryChoice
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("topLeague")]
    public string TopLeague { get; set; } = string.Empty;

    [JsonProperty("divisions")]
    public int Divisions { get; set; }

    /// <summary>
    /// Counted separately from Divisions. Both come straight from the JSON, with nothing here
    /// checking that one bounds the other.
    /// </summary>
    [JsonProperty("realDivisions")]
    public int RealDivisions { get; set; }

    [JsonProperty("clubs")]
    public int Clubs { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; } = string.Empty;
}

public sealed class ClubsResponse
{
    [JsonProperty("country")]
    public string Country { get; set; } = string.Empty;

    [JsonProperty("divisions")]
    public List<DivisionClubs> Divisions { get; set; } = new();
}

public sealed class DivisionClubs
{
    /// <summary>
    /// Tier identifies the division that the Clubs list belongs to; nothing here sorts divisions by
    /// it.
    /// </summary>
    [JsonProperty("tier")]
    public int Tier { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("clubs")]
    public List<ClubChoice> Clubs { get; set; } = new();
}

public sealed class ClubChoice
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    // Stadium name (real or generated) of the club's ground.
    [JsonProperty("stadium")]
    public string Stadium { get; set; } = string.Empty;

    /// <summary>
    /// The JSON key is "short", so the attribute maps it onto the Short property.
    /// </summary>
    [JsonProperty("short")]
    public string Short { get; set; } = string.Empty;

    [JsonProperty("capacity")]
    public int Capacity { get; set; }

    /// <summary>
    /// Marks a club taken from real data, as opposed to a generated one.
    /// </summary>
    [JsonProperty("real")]
    public bool Real { get; set; }
}
