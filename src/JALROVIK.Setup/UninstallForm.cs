/*
 * Asks for confirmation before removing the game. Remove calls Installer.Uninstall(null) directly
 * on the UI thread, then shows either success or the exception message in the same label. Each
 * message change is announced to screen readers through Program.RaiseLiveRegionChanged. Afterwards
 * Remove stays disabled and the Keep button, relabelled Close, is the only action left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALROVIK.Setup;

/// <summary>
/// Removes the game. The saved careers are never touched: the uninstaller only deletes the
/// program folder and its shortcuts, which is what lets a reinstall carry them over.
/// </summary>
internal sealed class UninstallForm : Form
{
    private readonly Label _message = new();
    private readonly Button _remove = new();
    private readonly Button _cancel = new();

    internal UninstallForm()
    {
        Text = "Remove Football Director";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(560, 190);
        Font = new Font("Segoe UI", 10);
        AutoScaleMode = AutoScaleMode.Font;

        _message.Text =
            "This removes Football Director and its shortcuts.\r\n\r\n" +
            "Your saved careers are kept, so reinstalling picks up where you left off.";
        _message.SetBounds(16, 16, 528, 90);
        _message.AccessibleName = "What removing Football Director does";

        _remove.Text = "&Remove";
        _remove.SetBounds(312, 132, 110, 32);
        _remove.AccessibleName = "Remove Football Director";
        _remove.Click += Remove_Click;

        _cancel.Text = "&Keep it";
        _cancel.SetBounds(434, 132, 110, 32);
        _cancel.AccessibleName = "Keep Football Director installed";
        _cancel.Click += (_, _) => Close();

        Controls.AddRange(new Control[] { _message, _remove, _cancel });
        // Enter removes and Escape keeps it, and focus starts on Remove.
        AcceptButton = _remove;
        CancelButton = _cancel;
        ActiveControl = _remove;
    }

    private void Remove_Click(object? sender, EventArgs e)
    {
        // Both buttons are disabled first so neither can be pressed again while the removal runs.
        _remove.Enabled = false;
        _cancel.Enabled = false;
        _message.Text = "Removing...";
        // Announced before the removal starts, because the next call blocks the UI thread until it
        // returns.
        Program.RaiseLiveRegionChanged(_message);

        try
        {
            Installer.Uninstall(null);
            _message.Text = "Football Director has been removed. Your saved careers are still on this computer.";
        }
        catch (Exception ex)
        {
            _message.Text = "Could not finish removing it: " + ex.Message;
        }
        // One announcement after the try covers both the success text and the failure text.
        Program.RaiseLiveRegionChanged(_message);
        // Remove is never re-enabled, so after either outcome only closing is possible.
        _cancel.Text = "&Close";
        _cancel.AccessibleName = "Close";
        _cancel.Enabled = true;
        _cancel.Focus();
    }
}
