/*
 * Declares the plain data shapes that the app deserializes from, or serializes to, JSON through
 * Newtonsoft.Json, covering the league table, match days, played matches, halftime substitutions,
 * the transfer market, finances and club infrastructure. Response types nest inside one another:
 * PlayMatchDayResponse carries a PlayedMatch and a LeagueTableResponse, and the infrastructure
 * response is a tree of per-area upgrade sets. MatchEventItem is shared by the full-match and
 * first-half results, and UpgradeInfo is shared by most infrastructure areas. Ids from the
 * halftime squad go back out in PlaySecondHalfRequest. Logic is limited to a few read-only
 * properties that turn a record into one readable sentence.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace JALROVIK.App.Models;

/// <summary>
/// Standings for one league, with the league's name. Every serialized property here and below is
/// mapped by an explicit JsonProperty key in camelCase, so a C# property can be renamed freely, but
/// changing a key string breaks the match with the JSON. A key missing from the payload leaves the
/// initializer value in place, which is why strings start empty and lists start as empty lists
/// rather than null.
/// </summary>
public sealed class LeagueTableResponse
{
    [JsonProperty("leagueName")]
    public string LeagueName { get; set; } = string.Empty;

    [JsonProperty("rows")]
    public List<LeagueTableRow> Rows { get; set; } = new();

    /// <summary>
    /// An int with no initializer, so it reads 0 when the key is absent.
    /// </summary>
    [JsonProperty("playerPosition")]
    public int PlayerPosition { get; set; }
}

/// <summary>
/// One club's line in the table. Every count is taken as sent and nothing here recomputes it.
/// </summary>
public sealed class LeagueTableRow
{
    [JsonProperty("position")]
    public int Position { get; set; }

    [JsonProperty("clubName")]
    public string ClubName { get; set; } = string.Empty;

    [JsonProperty("played")]
    public int Played { get; set; }

    [JsonProperty("wins")]
    public int Wins { get; set; }

    [JsonProperty("draws")]
    public int Draws { get; set; }

    [JsonProperty("losses")]
    public int Losses { get; set; }

    /// <summary>
    /// Read straight from JSON rather than derived from GoalsFor minus GoalsAgainst, so RowSummary
    /// prints whatever the payload holds even if the two disagree.
    /// </summary>
    [JsonProperty("goalDifference")]
    public int GoalDifference { get; set; }

    [JsonProperty("goalsFor")]
    public int GoalsFor { get; set; }

    [JsonProperty("goalsAgainst")]
    public int GoalsAgainst { get; set; }

    [JsonProperty("points")]
    public int Points { get; set; }

    [JsonProperty("isPlayerClub")]
    public bool IsPlayerClub { get; set; }

    /// <summary>
    /// One sentence per row, built only from the fields above. For Position 3, ClubName "Example
    /// Town", played 10, won 6, drew 2, lost 2, 18 for, 9 against, difference 9 and 20 points, it
    /// yields "3. Example Town. Played 10, won 6, drew 2, lost 2, goals 18 for and 9 against, goal
    /// difference 9, points 20". When IsPlayerClub is true, ". Your club." is appended. Otherwise
    /// nothing follows the points.
    /// </summary>
    public string RowSummary => $"{Position}. {ClubName}. Played {Played}, won {Wins}, drew {Draws}, lost {Losses}, goals {GoalsFor} for and {GoalsAgainst} against, goal difference {GoalDifference}, points {Points}" + (IsPlayerClub ? ". Your club." : string.Empty);
}

/// <summary>
/// The upcoming fixture for the player's club, with its venue, attendance and ticket figures and
/// the squad available for selection.
/// </summary>
public sealed class MatchDayResponse
{
    /// <summary>
    /// When the payload carries no fixture, absent fields keep their defaults of 0 and empty
    /// strings and lists. HasFixture is therefore the flag to test, not the emptiness of the team
    /// names.
    /// </summary>
    [JsonProperty("hasFixture")]
    public bool HasFixture { get; set; }

    [JsonProperty("week")]
    public int Week { get; set; }

    [JsonProperty("competition")]
    public string Competition { get; set; } = string.Empty;

    [JsonProperty("stage")]
    public string Stage { get; set; } = string.Empty;

    [JsonProperty("venue")]
    public string Venue { get; set; } = string.Empty;

    [JsonProperty("stadium")]
    public string Stadium { get; set; } = string.Empty;

    [JsonProperty("stadiumCapacity")]
    public int StadiumCapacity { get; set; }

    [JsonProperty("expectedAttendance")]
    public int ExpectedAttendance { get; set; }

    [JsonProperty("ticketPrice")]
    public int TicketPrice { get; set; }

    [JsonProperty("homeTeam")]
    public string HomeTeam { get; set; } = string.Empty;

    [JsonProperty("awayTeam")]
    public string AwayTeam { get; set; } = string.Empty;

    [JsonProperty("opponent")]
    public string Opponent { get; set; } = string.Empty;

    /// <summary>
    /// A count sent alongside SelectedNames. Nothing here ties the two together, so each is read as
    /// received.
    /// </summary>
    [JsonProperty("selectedCount")]
    public int SelectedCount { get; set; }

    [JsonProperty("selectedNames")]
    public List<string> SelectedNames { get; set; } = new();

    [JsonProperty("squad")]
    public List<SquadPlayerItem> Squad { get; set; } = new();

    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// The result of playing a whole match day: the player's match, text lines for other results, any
/// cup draws, and a dashboard and league table delivered in the same payload.
/// </summary>
public sealed class PlayMatchDayResponse
{
    [JsonProperty("phase")]
    public string Phase { get; set; } = string.Empty;

    [JsonProperty("match")]
    public PlayedMatch Match { get; set; } = new();

    [JsonProperty("otherResults")]
    public List<string> OtherResults { get; set; } = new();

    /// <summary>
    /// One entry per cup. Each entry has its own Active flag, so a reader can skip inactive cups.
    /// </summary>
    [JsonProperty("cupDraws")]
    public List<CupDrawUpdate> CupDraws { get; set; } = new();

    [JsonProperty("dashboard")]
    public DashboardData Dashboard { get; set; } = new();

    [JsonProperty("leagueTable")]
    public LeagueTableResponse LeagueTable { get; set; } = new();
}

/// <summary>
/// A single cup's draw, held as ready-made text lines in Draw rather than as structured pairings.
/// </summary>
public sealed class CupDrawUpdate
{
    [JsonProperty("active")]
    public bool Active { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("draw")]
    public List<string> Draw { get; set; } = new();
}

/// <summary>
/// A finished match. The goal counts and the ScoreLine string arrive separately and are not
/// cross-checked here.
/// </summary>
public sealed class PlayedMatch
{
    [JsonProperty("week")]
    public int Week { get; set; }

    [JsonProperty("competition")]
    public string Competition { get; set; } = string.Empty;

    [JsonProperty("stage")]
    public string Stage { get; set; } = string.Empty;

    [JsonProperty("attendance")]
    public int Attendance { get; set; }

    [JsonProperty("venue")]
    public string Venue { get; set; } = string.Empty;

    [JsonProperty("stadium")]
    public string Stadium { get; set; } = string.Empty;

    [JsonProperty("homeTeam")]
    public string HomeTeam { get; set; } = string.Empty;

    [JsonProperty("awayTeam")]
    public string AwayTeam { get; set; } = string.Empty;

    [JsonProperty("homeGoals")]
    public int HomeGoals { get; set; }

    [JsonProperty("awayGoals")]
    public int AwayGoals { get; set; }

    [JsonProperty("stoppageTime")]
    public int StoppageTime { get; set; }

    [JsonProperty("scoreLine")]
    public string ScoreLine { get; set; } = string.Empty;

    [JsonProperty("events")]
    public List<MatchEventItem> Events { get; set; } = new();
}

/// <summary>
/// A single match event. Both PlayedMatch and PlayFirstHalfResponse use this type for their event
/// lists.
/// </summary>
public sealed class MatchEventItem
{
    [JsonProperty("minute")]
    public int Minute { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;

    [JsonProperty("team")]
    public string Team { get; set; } = string.Empty;

    [JsonProperty("player")]
    public string Player { get; set; } = string.Empty;

    [JsonProperty("assist")]
    public string Assist { get; set; } = string.Empty;

    [JsonProperty("commentary")]
    public string Commentary { get; set; } = string.Empty;

    /// <summary>
    /// Picks a display line by priority: commentary first, then a line that includes the assist,
    /// then a plain line. The strings use an en dash between the minute and type and the team.
    /// </summary>
    public string Summary
    {
        get
        {
            // A blank or whitespace-only commentary counts as missing, so the fallback formats
            // still apply.
            if (!string.IsNullOrWhiteSpace(Commentary))
            {
                return Commentary;
            }

            // For minute 34, Type "Goal", Team "Home FC", Player "Player A" and Assist "Player B",
            // this gives "34' Goal – Home FC, Player A, assist by Player B".
            if (!string.IsNullOrWhiteSpace(Assist))
            {
                return $"{Minute}' {Type} – {Team}, {Player}, assist by {Assist}";
            }

            // With no assist, the player part is dropped when Player is blank. Minute 60, Type
            // "Card", Team "Away FC" and an empty Player give "60' Card – Away FC".
            return $"{Minute}' {Type} – {Team}{(string.IsNullOrWhiteSpace(Player) ? string.Empty : ", " + Player)}";
        }
    }
}

/// <summary>
/// The state at halftime: the score so far, the fixture details, first-half events and the squad
/// with on-pitch flags. It supplies the ids used to build a PlaySecondHalfRequest.
/// </summary>
public sealed class PlayFirstHalfResponse
{
    [JsonProperty("homeGoals")]
    public int HomeGoals { get; set; }

    [JsonProperty("awayGoals")]
    public int AwayGoals { get; set; }

    [JsonProperty("competition")]
    public string Competition { get; set; } = string.Empty;

    [JsonProperty("stage")]
    public string Stage { get; set; } = string.Empty;

    [JsonProperty("venue")]
    public string Venue { get; set; } = string.Empty;

    [JsonProperty("homeTeam")]
    public string HomeTeam { get; set; } = string.Empty;

    [JsonProperty("awayTeam")]
    public string AwayTeam { get; set; } = string.Empty;

    [JsonProperty("events")]
    public List<MatchEventItem> Events { get; set; } = new();

    /// <summary>
    /// Contains both players on the pitch and those off it. OnPitch tells the two groups apart.
    /// </summary>
    [JsonProperty("squad")]
    public List<HalftimeSquadPlayer> Squad { get; set; } = new();
}

/// <summary>
/// A squad member at halftime. Id is the value that HalftimeSubstitution refers to.
/// </summary>
public sealed class HalftimeSquadPlayer
{
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("position")]
    public string Position { get; set; } = string.Empty;

    [JsonProperty("overall")]
    public int Overall { get; set; }

    [JsonProperty("onPitch")]
    public bool OnPitch { get; set; }

    /// <summary>
    /// Puts two spaces before the parenthesis. Name "Player A", Position "DF" and Overall 71 give
    /// "Player A  (DF, 71)".
    /// </summary>
    public string DisplayLabel => $"{Name}  ({Position}, {Overall})";
}

/// <summary>
/// One swap, with each player identified by a string id of the same form as HalftimeSquadPlayer.Id.
/// </summary>
public sealed class HalftimeSubstitution
{
    [JsonProperty("playerOutId")]
    public string PlayerOutId { get; set; } = string.Empty;

    [JsonProperty("playerInId")]
    public string PlayerInId { get; set; } = string.Empty;
}

/// <summary>
/// The one outgoing body defined here. Newtonsoft writes its Substitutions list under the
/// "substitutions" key.
/// </summary>
public sealed class PlaySecondHalfRequest
{
    /// <summary>
    /// Starts empty, so a request with no changes serializes as an empty array rather than null.
    /// </summary>
    [JsonProperty("substitutions")]
    public List<HalftimeSubstitution> Substitutions { get; set; } = new();
}

/// <summary>
/// One page of transfer listings, together with the club's budget, spending limit and weekly wage
/// budget.
/// </summary>
public sealed class TransferMarketResponse
{
    [JsonProperty("window")]
    public string Window { get; set; } = string.Empty;

    [JsonProperty("budget")]
    public int Budget { get; set; }

    [JsonProperty("spendingLimit")]
    public int SpendingLimit { get; set; }

    [JsonProperty("wageBudgetWeekly")]
    public int WageBudgetWeekly { get; set; }

    /// <summary>
    /// TotalCount covers every matching listing, while Players holds only the current page. With
    /// TotalCount 45 and PageSize 20 there are three pages, the last holding 5.
    /// </summary>
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }

    [JsonProperty("page")]
    public int Page { get; set; }

    [JsonProperty("pageSize")]
    public int PageSize { get; set; }

    [JsonProperty("players")]
    public List<TransferMarketPlayer> Players { get; set; } = new();
}

/// <summary>
/// A single listing. ListingId identifies the listing, and PlayerId identifies the player who is
/// listed.
/// </summary>
public sealed class TransferMarketPlayer
{
    [JsonProperty("listingId")]
    public string ListingId { get; set; } = string.Empty;

    [JsonProperty("playerId")]
    public string PlayerId { get; set; } = string.Empty;

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("position")]
    public string Position { get; set; } = string.Empty;

    [JsonProperty("positionCode")]
    public string PositionCode { get; set; } = string.Empty;

    [JsonProperty("listingType")]
    public string ListingType { get; set; } = string.Empty;

    [JsonProperty("overall")]
    public int Overall { get; set; }

    [JsonProperty("age")]
    public int Age { get; set; }

    [JsonProperty("nationality")]
    public string Nationality { get; set; } = string.Empty;

    [JsonProperty("club")]
    public string Club { get; set; } = string.Empty;

    [JsonProperty("clubId")]
    public string ClubId { get; set; } = string.Empty;

    [JsonProperty("askingPrice")]
    public int AskingPrice { get; set; }

    [JsonProperty("wage")]
    public int Wage { get; set; }

    [JsonProperty("desiredWage")]
    public int DesiredWage { get; set; }

    [JsonProperty("minimumWage")]
    public int MinimumWage { get; set; }

    [JsonProperty("tags")]
    public List<string> Tags { get; set; } = new();

    /// <summary>
    /// AskingPrice is grouped with the current culture's separator, so 1500000 shows as "1,500,000"
    /// under an English culture. Tags are joined after the price, each preceded by ", ". An empty
    /// Tags list adds nothing.
    /// </summary>
    public string Summary => $"{Name}, {Position}, overall {Overall}, age {Age}, {Club}, asking price {AskingPrice:N0}" + (Tags.Count > 0 ? ", " + string.Join(", ", Tags) : string.Empty);
}

/// <summary>
/// The club's finances. Money is held in int, so Newtonsoft fails to deserialize a value outside
/// the Int32 range instead of truncating it.
/// </summary>
public sealed class FinanceResponse
{
    [JsonProperty("budget")]
    public int Budget { get; set; }

    [JsonProperty("transferBudget")]
    public int TransferBudget { get; set; }

    [JsonProperty("transferSpendingLimit")]
    public int TransferSpendingLimit { get; set; }

    [JsonProperty("balance")]
    public int Balance { get; set; }

    [JsonProperty("debt")]
    public int Debt { get; set; }

    /// <summary>
    /// Defaults to "£" only when the key is absent. A symbol sent by the payload replaces it.
    /// </summary>
    [JsonProperty("currencySymbol")]
    public string CurrencySymbol { get; set; } = "£";

    [JsonProperty("ticketPrice")]
    public int TicketPrice { get; set; }

    [JsonProperty("leagueName")]
    public string LeagueName { get; set; } = string.Empty;

    [JsonProperty("leagueTier")]
    public int LeagueTier { get; set; }

    [JsonProperty("boardConfidence")]
    public int BoardConfidence { get; set; }

    [JsonProperty("statusMessage")]
    public string StatusMessage { get; set; } = string.Empty;

    [JsonProperty("wageBudgetWeekly")]
    public int WageBudgetWeekly { get; set; }

    [JsonProperty("wageBudgetRemaining")]
    public int WageBudgetRemaining { get; set; }

    [JsonProperty("allocationPercent")]
    public int AllocationPercent { get; set; }

    [JsonProperty("projectedMonthlyNet")]
    public int ProjectedMonthlyNet { get; set; }

    [JsonProperty("wagePressurePercent")]
    public int WagePressurePercent { get; set; }

    /// <summary>
    /// Weekly income and cost components, each read as sent, together with a Net figure that is
    /// also sent rather than computed.
    /// </summary>
    [JsonProperty("weekly")]
    public FinanceWeeklyBreakdown Weekly { get; set; } = new();

    [JsonProperty("seasonTransfers")]
    public FinanceSeasonTransfers SeasonTransfers { get; set; } = new();

    [JsonProperty("club")]
    public FinanceClubInfo Club { get; set; } = new();
}

/// <summary>
/// Weekly amounts. Net is not derived from the other fields here, so a display should show it as
/// received.
/// </summary>
public sealed class FinanceWeeklyBreakdown
{
    [JsonProperty("sponsorship")]
    public int Sponsorship { get; set; }

    [JsonProperty("commercialIncome")]
    public int CommercialIncome { get; set; }

    [JsonProperty("facilityRevenue")]
    public int FacilityRevenue { get; set; }

    [JsonProperty("estimatedHomeGateRevenue")]
    public int EstimatedHomeGateRevenue { get; set; }

    [JsonProperty("wages")]
    public int Wages { get; set; }

    [JsonProperty("upkeep")]
    public int Upkeep { get; set; }

    [JsonProperty("net")]
    public int Net { get; set; }
}

/// <summary>
/// Season-to-date transfer income and spending, kept as two separate sums.
/// </summary>
public sealed class FinanceSeasonTransfers
{
    [JsonProperty("soldIncome")]
    public int SoldIncome { get; set; }

    [JsonProperty("boughtSpend")]
    public int BoughtSpend { get; set; }
}

public sealed class FinanceClubInfo
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("stadium")]
    public string Stadium { get; set; } = string.Empty;

    [JsonProperty("country")]
    public string Country { get; set; } = string.Empty;
}

/// <summary>
/// The root of the infrastructure tree, with one branch for each area. Every branch is pre-created,
/// so it can be navigated without null checks when keys are missing.
/// </summary>
public sealed class InfrastructureResponse
{
    [JsonProperty("club")]
    public InfrastructureClub Club { get; set; } = new();

    [JsonProperty("stadium")]
    public StadiumInfrastructure Stadium { get; set; } = new();

    [JsonProperty("commercial")]
    public CommercialInfrastructure Commercial { get; set; } = new();

    [JsonProperty("training")]
    public TrainingInfrastructure Training { get; set; } = new();

    [JsonProperty("youth")]
    public YouthInfrastructure Youth { get; set; } = new();
}

public sealed class InfrastructureClub
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("budget")]
    public int Budget { get; set; }

    [JsonProperty("balance")]
    public int Balance { get; set; }

    [JsonProperty("transferBudget")]
    public int TransferBudget { get; set; }

    [JsonProperty("ticketPrice")]
    public int TicketPrice { get; set; }

    [JsonProperty("weeklyUpkeep")]
    public int WeeklyUpkeep { get; set; }

    [JsonProperty("weeklyFacilityIncome")]
    public int WeeklyFacilityIncome { get; set; }

    [JsonProperty("estimatedHomeGateRevenue")]
    public int EstimatedHomeGateRevenue { get; set; }
}

/// <summary>
/// The upgrade state of one facility. The same type is reused for the stadium, commercial, training
/// and youth areas.
/// </summary>
public sealed class UpgradeInfo
{
    [JsonProperty("currentLevel")]
    public int CurrentLevel { get; set; }

    [JsonProperty("nextLevel")]
    public int NextLevel { get; set; }

    [JsonProperty("maxLevel")]
    public int MaxLevel { get; set; }

    [JsonProperty("cost")]
    public int Cost { get; set; }

    [JsonProperty("canUpgrade")]
    public bool CanUpgrade { get; set; }

    [JsonProperty("isMaxed")]
    public bool IsMaxed { get; set; }

    /// <summary>
    /// IsMaxed alone chooses the text. When it is true, NextLevel and Cost are ignored and level 5
    /// shows "Level 5 (maxed)". Otherwise level 2, next level 3 and cost 25000 give "Level 2 to 3,
    /// cost 25,000". CanUpgrade plays no part in the text.
    /// </summary>
    public string Summary => IsMaxed ? $"Level {CurrentLevel} (maxed)" : $"Level {CurrentLevel} to {NextLevel}, cost {Cost:N0}";
}

/// <summary>
/// Stadium capacity is counted in seats rather than levels, so it has its own shape.
/// SuggestedTarget arrives separately; for example, 10000 current plus 2000 suggested would pair
/// with a target of 12000, but the target is not computed here.
/// </summary>
public sealed class CapacityUpgradeInfo
{
    [JsonProperty("currentCapacity")]
    public int CurrentCapacity { get; set; }

    [JsonProperty("suggestedIncrease")]
    public int SuggestedIncrease { get; set; }

    [JsonProperty("suggestedTarget")]
    public int SuggestedTarget { get; set; }

    [JsonProperty("cost")]
    public int Cost { get; set; }

    [JsonProperty("canUpgrade")]
    public bool CanUpgrade { get; set; }

    [JsonProperty("isMaxed")]
    public bool IsMaxed { get; set; }
}

/// <summary>
/// Groups the stadium's upgrades. Capacity uses CapacityUpgradeInfo, and the other three use
/// UpgradeInfo.
/// </summary>
public sealed class StadiumUpgradeSet
{
    [JsonProperty("capacity")]
    public CapacityUpgradeInfo Capacity { get; set; } = new();

    [JsonProperty("seating")]
    public UpgradeInfo Seating { get; set; } = new();

    [JsonProperty("pitch")]
    public UpgradeInfo Pitch { get; set; } = new();

    [JsonProperty("facilities")]
    public UpgradeInfo Facilities { get; set; } = new();
}

/// <summary>
/// Current stadium levels, held as plain ints, together with the matching upgrade options under
/// Upgrades.
/// </summary>
public sealed class StadiumInfrastructure
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("capacity")]
    public int Capacity { get; set; }

    [JsonProperty("seatingLevel")]
    public int SeatingLevel { get; set; }

    [JsonProperty("pitchQuality")]
    public int PitchQuality { get; set; }

    [JsonProperty("facilitiesLevel")]
    public int FacilitiesLevel { get; set; }

    [JsonProperty("clubShopLevel")]
    public int ClubShopLevel { get; set; }

    [JsonProperty("cafeLevel")]
    public int CafeLevel { get; set; }

    [JsonProperty("hospitalityLevel")]
    public int HospitalityLevel { get; set; }

    [JsonProperty("fanZoneLevel")]
    public int FanZoneLevel { get; set; }

    [JsonProperty("parkingLevel")]
    public int ParkingLevel { get; set; }

    [JsonProperty("weeklyFacilityIncome")]
    public int WeeklyFacilityIncome { get; set; }

    [JsonProperty("upgrades")]
    public StadiumUpgradeSet Upgrades { get; set; } = new();
}

/// <summary>
/// The revenue-side facilities. Each one carries its own UpgradeInfo.
/// </summary>
public sealed class CommercialInfrastructure
{
    [JsonProperty("clubShop")]
    public UpgradeInfo ClubShop { get; set; } = new();

    [JsonProperty("cafe")]
    public UpgradeInfo Cafe { get; set; } = new();

    [JsonProperty("hospitality")]
    public UpgradeInfo Hospitality { get; set; } = new();

    [JsonProperty("fanZone")]
    public UpgradeInfo FanZone { get; set; } = new();

    [JsonProperty("parking")]
    public UpgradeInfo Parking { get; set; } = new();
}

public sealed class TrainingUpgradeSet
{
    [JsonProperty("training")]
    public UpgradeInfo Training { get; set; } = new();

    [JsonProperty("medical")]
    public UpgradeInfo Medical { get; set; } = new();

    [JsonProperty("trainingGround")]
    public UpgradeInfo TrainingGround { get; set; } = new();

    [JsonProperty("sportsScience")]
    public UpgradeInfo SportsScience { get; set; } = new();
}

/// <summary>
/// Training levels and intensity, with the upgrade options nested under Upgrades.
/// </summary>
public sealed class TrainingInfrastructure
{
    [JsonProperty("level")]
    public int Level { get; set; }

    [JsonProperty("medicalLevel")]
    public int MedicalLevel { get; set; }

    [JsonProperty("intensity")]
    public int Intensity { get; set; }

    [JsonProperty("trainingGroundLevel")]
    public int TrainingGroundLevel { get; set; }

    [JsonProperty("sportsScienceLevel")]
    public int SportsScienceLevel { get; set; }

    [JsonProperty("upgrades")]
    public TrainingUpgradeSet Upgrades { get; set; } = new();
}

public sealed class YouthUpgradeSet
{
    [JsonProperty("academy")]
    public UpgradeInfo Academy { get; set; } = new();

    [JsonProperty("recruitment")]
    public UpgradeInfo Recruitment { get; set; } = new();

    [JsonProperty("scouting")]
    public UpgradeInfo Scouting { get; set; } = new();
}

/// <summary>
/// Holds only upgrade options, with no separate level fields; youth levels are read from each
/// UpgradeInfo.CurrentLevel.
/// </summary>
public sealed class YouthInfrastructure
{
    [JsonProperty("upgrades")]
    public YouthUpgradeSet Upgrades { get; set; } = new();
}

/// <summary>
/// The reply to an upgrade action. It carries only a text message.
/// </summary>
public sealed class InfrastructureUpgradeResponse
{
    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;
}
