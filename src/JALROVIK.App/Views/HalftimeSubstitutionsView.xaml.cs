/*
 * Shows the halftime score and the players on the pitch, and lets the user set up to three
 * substitutions, each pairing a player going off with a bench player coming on. Loading fills the
 * labels and pitch list, then RebuildCombos fills all six dropdowns. Each selection change
 * rebuilds them again, so a player picked in one slot drops out of the later slots' lists. The
 * _updatingCombos flag keeps the rebuild's own selection changes from starting another rebuild.
 * Confirm or skip navigates back, then passes the chosen pairs, or an empty list, to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALROVIK.App.Models;
using JALROVIK.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JALROVIK.App.Views;

public partial class HalftimeSubstitutionsView : UserControl
{
    private readonly AppServices _services;
    private readonly PlayFirstHalfResponse _halftimeData;
    private readonly Action<List<HalftimeSubstitution>> _onConfirmed;

    // Three substitution slots — one (out, in) pair each.
    private readonly (ComboBox Out, ComboBox In)[] _slots;

    /// <summary>
    /// Set while RebuildCombos replaces items; assigning SelectedItem there raises
    /// SelectionChanged, and without this guard each rebuild would trigger another.
    /// </summary>
    private bool _updatingCombos;

    public HalftimeSubstitutionsView(
        AppServices services,
        PlayFirstHalfResponse halftimeData,
        Action<List<HalftimeSubstitution>> onConfirmed)
    {
        _services = services;
        _halftimeData = halftimeData;
        _onConfirmed = onConfirmed;

        InitializeComponent();

        // Assigned after InitializeComponent, which creates the named combos; slot order decides
        // which slot keeps a player when two want the same one.
        _slots =
        [
            (Sub1Out, Sub1In),
            (Sub2Out, Sub2In),
            (Sub3Out, Sub3In),
        ];

        Loaded += HalftimeSubstitutionsView_Loaded;
    }

    // ── Population ────────────────────────────────────────────────────────

    private void HalftimeSubstitutionsView_Loaded(object sender, RoutedEventArgs e)
    {
        ScoreText.Text = $"{_halftimeData.HomeTeam}  {_halftimeData.HomeGoals} – {_halftimeData.AwayGoals}  {_halftimeData.AwayTeam}";
        CompetitionText.Text = $"{_halftimeData.Competition}  |  {_halftimeData.Stage}  |  {_halftimeData.Venue}  |  Half Time";

        // Only a read-only display list; the dropdowns re-query the squad themselves.
        var onPitch = _halftimeData.Squad.Where(p => p.OnPitch).ToList();

        PitchPlayersList.Items.Clear();
        foreach (var p in onPitch)
            PitchPlayersList.Items.Add($"  {p.DisplayLabel}");

        RebuildCombos();

        // Send focus to the first combo so the user can start working
        // through the dropdowns without clicking.
        Sub1Out.Focus(FocusState.Programmatic);
    }

    // ── Combo management ──────────────────────────────────────────────────

    /// <summary>
    /// Rebuilds all combo items, excluding players already assigned in earlier slots.
    /// </summary>
    private void RebuildCombos()
    {
        _updatingCombos = true;
        // The finally resets the flag even if a rebuild throws, otherwise both handlers would stay
        // silenced for good.
        try
        {
            var onPitch = _halftimeData.Squad.Where(p => p.OnPitch).ToList();
            var offPitch = _halftimeData.Squad.Where(p => !p.OnPitch).ToList();

            // Track which player IDs are already assigned across all slots.
            var usedOutIds = new HashSet<string>();
            var usedInIds = new HashSet<string>();

            for (int i = 0; i < _slots.Length; i++)
            {
                var (outCombo, inCombo) = _slots[i];

                // Read before the combo is cleared, since clearing discards the current selection.
                string? prevOutId = GetSelectedId(outCombo);
                string? prevInId = GetSelectedId(inCombo);

                // Only ids from earlier slots are excluded. Example: slot 1 and slot 2 both held
                // player A; slot 2's list now lacks A, so its selection falls back to the
                // placeholder.
                var availableOut = onPitch
                    .Where(p => !usedOutIds.Contains(p.Id))
                    .ToList();

                var availableIn = offPitch
                    .Where(p => !usedInIds.Contains(p.Id))
                    .ToList();

                RebuildSingleCombo(outCombo, availableOut, prevOutId, "— no substitution —");
                RebuildSingleCombo(inCombo, availableIn, prevInId, "— select player —");

                // Track this slot's selection so the next slot sees it as used.
                if (!string.IsNullOrEmpty(prevOutId)) usedOutIds.Add(prevOutId);
                if (!string.IsNullOrEmpty(prevInId)) usedInIds.Add(prevInId);
            }
        }
        finally
        {
            _updatingCombos = false;
        }
    }

    /// <summary>
    /// Rebuilds the items of a single combo, preserving the current selection if possible.
    /// </summary>
    private static void RebuildSingleCombo(
        ComboBox combo,
        List<HalftimeSquadPlayer> players,
        string? selectedId,
        string placeholderText)
    {
        combo.Items.Clear();

        // Placeholder item
        combo.Items.Add(new ComboBoxItem { Content = placeholderText, Tag = string.Empty });

        ComboBoxItem? selectedItem = null;
        foreach (var p in players)
        {
            var item = new ComboBoxItem { Content = p.DisplayLabel, Tag = p.Id };
            combo.Items.Add(item);
            if (p.Id == selectedId)
            {
                selectedItem = item;
            }
        }

        // Restore selection or fall back to placeholder (index 0)
        combo.SelectedItem = selectedItem ?? combo.Items[0];
    }

    private static string? GetSelectedId(ComboBox combo)
    {
        // Null covers no selection, the placeholder, and any tag that is not a non-empty string.
        if (combo.SelectedItem is ComboBoxItem item && item.Tag is string id && !string.IsNullOrEmpty(id))
            return id;
        return null;
    }

    // ── Selection change handlers ─────────────────────────────────────────

    private void SubOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingCombos) return;
        RebuildCombos();
    }

    private void SubIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingCombos) return;
        RebuildCombos();
    }

    // ── Button handlers ───────────────────────────────────────────────────

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // Substitutions are read from the combos first; the callback runs only after navigating
        // back.
        var substitutions = BuildSubstitutions();
        _services.Navigation.GoBack();
        _onConfirmed(substitutions);
    }

    private void SkipButton_Click(object sender, RoutedEventArgs e)
    {
        _services.Navigation.GoBack();
        // Same shape as confirming with every slot left empty.
        _onConfirmed(new List<HalftimeSubstitution>());
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    private List<HalftimeSubstitution> BuildSubstitutions()
    {
        var result = new List<HalftimeSubstitution>();
        foreach (var (outCombo, inCombo) in _slots)
        {
            string? outId = GetSelectedId(outCombo);
            string? inId = GetSelectedId(inCombo);

            // A slot counts only when both sides are chosen; an "out" without an "in", or the
            // reverse, is left out of the result.
            if (!string.IsNullOrEmpty(outId) && !string.IsNullOrEmpty(inId))
                result.Add(new HalftimeSubstitution { PlayerOutId = outId, PlayerInId = inId });
        }
        return result;
    }
}
