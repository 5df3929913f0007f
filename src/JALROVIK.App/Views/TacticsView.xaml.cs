/*
 * Loads tactics from the backend into combo boxes, sliders and check boxes when the control loads,
 * and saves them back when the user confirms. The _loading flag suppresses the selection-changed
 * handlers while values are set in code, so labels and help text are refreshed once, by the
 * explicit UpdateSliderLabels call at the end of loading. Saving reads every control into a JSON
 * payload for "setTactics", stores the reply message on the session and navigates back.
 */
using System;
using System.Collections.Generic;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;

namespace JALROVIK.App.Views;

public partial class TacticsView : UserControl
{
    private readonly AppServices _services;
    /// <summary>
    /// Starts true, so selection changes raised before UserControl_Loaded finishes do not refresh
    /// labels.
    /// </summary>
    private bool _loading = true;

    // Short help text per formation / mentality so new players know what
    // they're asking for. Keys match the ComboBox Tag values.
    private static readonly Dictionary<string, string> FormationHelpText =
        new Dictionary<string, string>
        {
            ["F442"] = "Goalkeeper, right back, two centre backs, left back, right midfielder, two central midfielders, left midfielder, two strikers. Solid and simple; can be outnumbered in midfield by three-man middles.",
            ["F433"] = "Back four, one defensive midfielder with two central midfielders, two wingers and a striker. Wide attacking threat; the wingers stretch a back three.",
            ["F352"] = "Three centre backs, wing backs at right and left midfield, three central midfielders, two strikers. Wins the midfield battle but the flanks can be exposed by wingers.",
            ["F4231"] = "Back four, two defensive midfielders, an attacking midfielder between two wingers, and a lone striker. Balanced, strong through the middle.",
            ["F532"] = "Five at the back with wing backs, three central midfielders, two strikers. Very hard to break down, especially against a lone striker; fewer players forward.",
            ["F451"] = "Back four, five across midfield including wide midfielders, one striker. Packs the middle and defends well; relies on the lone striker."
        };

    private static readonly Dictionary<string, string> MentalityHelpText =
        new Dictionary<string, string>
        {
            ["DEFENSIVE"] = "Attack down a fifth, defence up a quarter. Concedes far less against stronger sides; scores little.",
            ["CAUTIOUS"] = "Slightly fewer goals both ways. Sensible away from home or protecting a lead.",
            ["BALANCED"] = "No modifiers. Let the players decide it.",
            ["ATTACKING"] = "Attack up a tenth, defence weakened by a sixth. More goals for you and for them.",
            ["ALL_OUT"] = "Attack up a fifth, defence down by a third. Chasing a game only; a good side will punish it."
        };

    public TacticsView(AppServices services)
    {
        InitializeComponent();
        _services = services;
    }

    /// <summary>
    /// Returning early on a null result still runs the finally block, which clears _loading, but
    /// skips the focus call at the end.
    /// </summary>
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            _loading = true;
            var t = await _services.Backend.InvokeAsync<JObject>("getTactics");
            if (t == null) return;

            // Missing fields fall back to defaults. For example, with no formationCode the "F442"
            // tag is looked up, and a tag that matches no item selects the first item.
            SelectComboByTag(FormationCombo, t["formationCode"]?.ToString() ?? "F442");
            SelectComboByTag(MentalityCombo, t["mentalityCode"]?.ToString() ?? "BALANCED");
            SelectComboByTag(StyleCombo, t["styleCode"]?.ToString() ?? "DIRECT");
            // A key that is absent yields null from the indexer, so the ?? default of 10 applies.
            PressingSlider.Value = t["pressing"]?.Value<int>() ?? 10;
            PassingSlider.Value = t["passingDirectness"]?.Value<int>() ?? 10;
            TempoSlider.Value = t["tempo"]?.Value<int>() ?? 10;
            WidthSlider.Value = t["width"]?.Value<int>() ?? 10;
            DefLineSlider.Value = t["defensiveLine"]?.Value<int>() ?? 10;
            OffsideTrapCheck.IsChecked = t["offsideTrap"]?.Value<bool>() ?? false;
            CounterAttackCheck.IsChecked = t["counterAttack"]?.Value<bool>() ?? false;
            PlayOutCheck.IsChecked = t["playOutFromBack"]?.Value<bool>() ?? false;
            // Needed here because the combo handlers ignored the changes made above while _loading
            // was true.
            UpdateSliderLabels();
            Announce.SetLiveText(StatusText, "Tactics loaded.");
        }
        catch (Exception ex)
        {
            // Errors are shown in the status text rather than escaping this async void handler.
            Announce.SetLiveText(StatusText, ex.Message);
        }
        finally
        {
            // Cleared in finally so the handlers respond to user changes even after a failed load.
            _loading = false;
        }

        FormationCombo.Focus(FocusState.Programmatic);
    }

    private void UpdateHelpText()
    {
        // With nothing selected the key is the empty string, which matches no entry, so the help
        // text is cleared.
        var formation = (FormationCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        var mentality = (MentalityCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

        FormationHelp.Text = FormationHelpText.TryGetValue(formation, out var fh) ? fh : string.Empty;
        MentalityHelp.Text = MentalityHelpText.TryGetValue(mentality, out var mh) ? mh : string.Empty;
    }

    private void UpdateSliderLabels()
    {
        UpdateHelpText();
        // The cast truncates, so a slider value of 12.7 is shown as "12", the same value that is
        // saved.
        PressingValue.Text = ((int)PressingSlider.Value).ToString();
        PassingValue.Text = ((int)PassingSlider.Value).ToString();
        TempoValue.Text = ((int)TempoSlider.Value).ToString();
        WidthValue.Text = ((int)WidthSlider.Value).ToString();
        DefLineValue.Text = ((int)DefLineSlider.Value).ToString();
    }

    /// <summary>
    /// Compares each item's Tag as a string and selects the first match. If nothing matches, index
    /// 0 is selected.
    /// </summary>
    private static void SelectComboByTag(ComboBox combo, string tag)
    {
        for (var i = 0; i < combo.Items.Count; i++)
        {
            var item = combo.Items[i] as ComboBoxItem;
            if (item != null && item.Tag?.ToString() == tag)
            {
                combo.SelectIndexSafe(i);
                return;
            }
        }
        combo.SelectIndexSafe(0);
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Defaults match the ones used when loading, so an unselected combo saves the same
            // value it would load as.
            var formation = (FormationCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "F442";
            var mentality = (MentalityCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "BALANCED";
            var style = (StyleCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "DIRECT";

            // Field names differ from the ones read in UserControl_Loaded: "formation",
            // "mentality" and "style" here, versus "formationCode", "mentalityCode" and
            // "styleCode" there. The slider values are truncated to whole numbers.
            var payload = new JObject
            {
                ["formation"] = formation,
                ["mentality"] = mentality,
                ["style"] = style,
                ["pressing"] = (int)PressingSlider.Value,
                ["passingDirectness"] = (int)PassingSlider.Value,
                ["tempo"] = (int)TempoSlider.Value,
                ["width"] = (int)WidthSlider.Value,
                ["defensiveLine"] = (int)DefLineSlider.Value,
                ["offsideTrap"] = OffsideTrapCheck.IsChecked == true,
                ["counterAttack"] = CounterAttackCheck.IsChecked == true,
                ["playOutFromBack"] = PlayOutCheck.IsChecked == true
            };
            var result = await _services.Backend.InvokeAsync<JObject>("setTactics", payload);
            // Uses the backend's "message" when present, otherwise "Tactics saved.". It is stored
            // on the session before navigating back.
            _services.Session.PendingStatusMessage = result?["message"]?.ToString() ?? "Tactics saved.";
            _services.Navigation.GoBack();
        }
        catch (Exception ex)
        {
            // On failure the view stays open and shows the error, so the user's unsaved choices
            // remain in the controls.
            Announce.SetLiveText(StatusText, ex.Message);
        }
    }

    private void FormationCombo_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (!_loading) UpdateSliderLabels();
    }

    private void MentalityCombo_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (!_loading) UpdateSliderLabels();
    }

    /// <summary>
    /// Style has no help text, but it still refreshes the labels like the other two combo handlers.
    /// </summary>
    private void StyleCombo_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (!_loading) UpdateSliderLabels();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
    }
}
