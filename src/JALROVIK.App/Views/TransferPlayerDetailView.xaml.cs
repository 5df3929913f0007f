/*
 * Shows one transfer-market player's details and leads on to negotiation. On load it sets the bid
 * buttons by listing type, asks the backend for "getPlayerDetail" with the player's id, and fills
 * the page from the returned JSON. Any field missing from the reply, or the whole reply if the
 * call fails, falls back to the listing's own values or to an "Unknown"/"-" placeholder.
 * Goalkeepers get clean-sheet lines in place of goal and assist lines. The bid buttons open
 * TransferNegotiationView with either the listing as given or a copy marked as a loan.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using JALROVIK.App.Models;
using JALROVIK.App.Services;

namespace JALROVIK.App.Views;

public partial class TransferPlayerDetailView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// The listing this page was opened for: it supplies fallback values and is what the bid
    /// buttons pass on.
    /// </summary>
    private readonly TransferMarketPlayer _player;

    public TransferPlayerDetailView(AppServices services, TransferMarketPlayer player)
    {
        InitializeComponent();
        _services = services;
        _player = player;
    }

    /// <summary>
    /// Comparisons are case-insensitive; any listing type other than FreeAgent or Loan keeps the
    /// XAML button text and leaves the loan button visible.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Configure buttons based on listing type
        if (string.Equals(_player.ListingType, "FreeAgent", StringComparison.OrdinalIgnoreCase))
        {
            MakeBidButton.Content = "Negotiate Contract";
            LoanBidButton.Visibility = Visibility.Collapsed;
        }
        else if (string.Equals(_player.ListingType, "Loan", StringComparison.OrdinalIgnoreCase))
        {
            MakeBidButton.Content = "Submit Loan Offer";
            LoanBidButton.Visibility = Visibility.Collapsed;
        }

        try
        {
            // If the backend call throws, or PopulateDetails throws while reading the reply (for
            // example a non-numeric value read as int), the catch redraws the whole page from the
            // listing alone.
            PopulateDetails(await _services.Backend.InvokeAsync<JObject>("getPlayerDetail", new { id = _player.PlayerId }));
        }
        catch
        {
            // Detail unavailable; show what we have from the listing
            PopulateDetails(null);
        }

        // Focus moves to the summary only after one of the two PopulateDetails calls has filled
        // it.
        PlayerSummaryText.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Each value is read with ?. and ??, so a null detail or a missing key both yield the
    /// fallback; only name, position, age, overall, nationality, club and wage have listing
    /// fallbacks, and every other number falls back to 0.
    /// </summary>
    private void PopulateDetails(JObject? detail)
    {
        var name = detail?["name"]?.ToString() ?? _player.Name;
        var position = detail?["position"]?.ToString() ?? _player.Position;
        var age = detail?["age"]?.Value<int>() ?? _player.Age;
        var overall = detail?["overall"]?.Value<int>() ?? _player.Overall;
        var nationality = detail?["nationality"]?.ToString() ?? _player.Nationality;
        var club = detail?["club"]?.ToString() ?? _player.Club;
        // Potential has no listing value, so 0 stands for unknown and is shown as "Unknown".
        var potential = detail?["potential"]?.Value<int>() ?? 0;

        // Only the exact word "Goalkeeper" in any letter case counts; this flag drives both the
        // season and career blocks below.
        bool isGoalkeeper = string.Equals(position, "Goalkeeper", StringComparison.OrdinalIgnoreCase);

        // Core attributes
        PlayerNameText.Text = name;
        PositionText.Text = $"Position: {position}";
        AgeText.Text = $"Age: {age}";
        NationalityText.Text = $"Nationality: {nationality}";
        OverallText.Text = $"Overall rating: {overall}";
        PotentialText.Text = potential > 0 ? $"Potential: {potential}" : "Potential: Unknown";
        CurrentClubText.Text = $"Current club: {club}";

        // Detailed attributes (0 for missing/unknown values)
        var goalkeeping = detail?["goalkeeping"]?.Value<int>() ?? 0;
        var defending = detail?["defending"]?.Value<int>() ?? 0;
        var passing = detail?["passing"]?.Value<int>() ?? 0;
        var shooting = detail?["shooting"]?.Value<int>() ?? 0;
        var pace = detail?["pace"]?.Value<int>() ?? 0;
        var physical = detail?["physical"]?.Value<int>() ?? 0;

        // Zero or negative attributes print as "-", so a reply without "pace" shows "Pace: -".
        GoalkeepingText.Text = $"Goalkeeping: {(goalkeeping > 0 ? goalkeeping.ToString() : "-")}";
        DefendingText.Text = $"Defending: {(defending > 0 ? defending.ToString() : "-")}";
        PassingText.Text = $"Passing: {(passing > 0 ? passing.ToString() : "-")}";
        ShootingText.Text = $"Shooting: {(shooting > 0 ? shooting.ToString() : "-")}";
        PaceText.Text = $"Pace: {(pace > 0 ? pace.ToString() : "-")}";
        PhysicalText.Text = $"Physical: {(physical > 0 ? physical.ToString() : "-")}";

        // Season statistics
        var appearances = detail?["appearances"]?.Value<int>() ?? 0;
        var goals = detail?["goals"]?.Value<int>() ?? 0;
        var assists = detail?["assists"]?.Value<int>() ?? 0;
        var cleanSheets = detail?["cleanSheets"]?.Value<int>() ?? 0;

        AppearancesText.Text = $"Season appearances: {appearances}";
        GoalsText.Text = $"Season goals: {goals}";
        AssistsText.Text = $"Season assists: {assists}";
        // Goalkeepers: show clean sheets instead of goals/assists
        if (isGoalkeeper)
        {
            // For a keeper with 0 goals and 1 assist, the goals line is hidden, the assists line
            // shows, and clean sheets appear; the else branch sets all three visibilities too, so
            // no state from an earlier call is left behind.
            GoalsText.Visibility = goals > 0 ? Visibility.Visible : Visibility.Collapsed;
            AssistsText.Visibility = assists > 0 ? Visibility.Visible : Visibility.Collapsed;
            CleanSheetsText.Text = $"Season clean sheets: {cleanSheets}";
            CleanSheetsText.Visibility = Visibility.Visible;
        }
        else
        {
            GoalsText.Visibility = Visibility.Visible;
            AssistsText.Visibility = Visibility.Visible;
            CleanSheetsText.Visibility = Visibility.Collapsed;
        }

        // Career statistics
        var careerApps = detail?["careerAppearances"]?.Value<int>() ?? 0;
        var careerGoals = detail?["careerGoals"]?.Value<int>() ?? 0;
        var careerAssists = detail?["careerAssists"]?.Value<int>() ?? 0;
        var careerCleanSheets = detail?["careerCleanSheets"]?.Value<int>() ?? 0;

        CareerAppearancesText.Text = $"Career appearances: {careerApps}";
        CareerGoalsText.Text = $"Career goals: {careerGoals}";
        CareerAssistsText.Text = $"Career assists: {careerAssists}";
        if (isGoalkeeper)
        {
            // Career lines follow the same keeper rule as the season lines.
            CareerGoalsText.Visibility = careerGoals > 0 ? Visibility.Visible : Visibility.Collapsed;
            CareerAssistsText.Visibility = careerAssists > 0 ? Visibility.Visible : Visibility.Collapsed;
            CareerCleanSheetsText.Text = $"Career clean sheets: {careerCleanSheets}";
            CareerCleanSheetsText.Visibility = Visibility.Visible;
        }
        else
        {
            CareerGoalsText.Visibility = Visibility.Visible;
            CareerAssistsText.Visibility = Visibility.Visible;
            CareerCleanSheetsText.Visibility = Visibility.Collapsed;
        }

        // Transfer details
        var value = detail?["value"]?.Value<int>() ?? 0;
        // Wage falls back to the listing's wage, so the wage line always shows a figure, unlike
        // value and contract years, which show "Unknown" at 0.
        var wage = detail?["wage"]?.Value<int>() ?? _player.Wage;
        var contractYears = detail?["contractYears"]?.Value<int>() ?? 0;

        ValueText.Text = value > 0 ? $"Transfer value: {Numbers.SpokenMoney(value)}" : "Transfer value: Unknown";
        WageText.Text = $"Current wage: {Numbers.SpokenMoney(wage)} per week";
        ContractYearsText.Text = contractYears > 0 ? $"Contract years remaining: {contractYears}" : "Contract: Unknown";
        AskingPriceText.Text = _player.AskingPrice > 0 ? $"Asking price: {Numbers.SpokenMoney(_player.AskingPrice)}" : "Asking price: Not listed";
        // Free agents never show an asking price, even when the listing has one.
        AskingPriceText.Visibility = string.Equals(_player.ListingType, "FreeAgent", StringComparison.OrdinalIgnoreCase) ? Visibility.Collapsed : Visibility.Visible;

        // Status flags
        ShortlistedText.Text = $"Shortlisted: {(detail?["shortlisted"]?.Value<bool>() == true ? "Yes" : "No")}";
        ScoutedText.Text = $"Scouted: {(detail?["scouted"]?.Value<bool>() == true ? "Yes" : "No")}";

        // Additional info
        MoraleText.Text = $"Morale: {detail?["moraleText"]?.ToString() ?? "Unknown"}";
        FitnessText.Text = $"Fitness: {detail?["fitness"]?.ToString() ?? "Unknown"}";
        // An empty tag list prints "Tags: none"; otherwise tags are joined with commas.
        TagsText.Text = _player.Tags.Count > 0
            ? $"Tags: {string.Join(", ", _player.Tags)}"
            : "Tags: none";

        // Accessibility summary
        var summary = new System.Text.StringBuilder();
        // The summary repeats the key facts as one string and leaves out potential, value and
        // asking price when they are 0, so a listing-only player with no asking price reads just
        // name, position, age, overall, club and wage.
        summary.Append($"{name}. ");
        summary.Append($"Position: {position}. ");
        summary.Append($"Age: {age}. ");
        summary.Append($"Overall: {overall}. ");
        if (potential > 0) summary.Append($"Potential: {potential}. ");
        summary.Append($"Club: {club}. ");
        if (value > 0) summary.Append($"Value: {Numbers.SpokenMoney(value)}. ");
        summary.Append($"Wage: {Numbers.SpokenMoney(wage)} per week. ");
        if (_player.AskingPrice > 0) summary.Append($"Asking price: {Numbers.SpokenMoney(_player.AskingPrice)}. ");

        PlayerSummaryText.Text = summary.ToString();
    }

    private void MakeBidButton_Click(object sender, RoutedEventArgs e)
    {
        // The listing passes through unchanged, keeping its own ListingType.
        _services.Navigation.Navigate(new TransferNegotiationView(_services, _player), true);
    }

    private void LoanBidButton_Click(object sender, RoutedEventArgs e)
    {
        // The loan button is only visible for listings that are neither FreeAgent nor Loan; this
        // copy forces ListingType to "Loan" while _player keeps its type for this page.
        var loanPlayer = new TransferMarketPlayer
        {
            ListingId = _player.ListingId,
            PlayerId = _player.PlayerId,
            Name = _player.Name,
            Position = _player.Position,
            PositionCode = _player.PositionCode,
            ListingType = "Loan",
            Overall = _player.Overall,
            Age = _player.Age,
            Nationality = _player.Nationality,
            Club = _player.Club,
            ClubId = _player.ClubId,
            AskingPrice = _player.AskingPrice,
            Wage = _player.Wage,
            Tags = _player.Tags
        };
        _services.Navigation.Navigate(new TransferNegotiationView(_services, loanPlayer), true);
    }

    private void BackButton_Click(object sender, RoutedEventArgs e) => _services.Navigation.GoBack();
}
