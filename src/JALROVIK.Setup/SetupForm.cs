/*
 * Drives the installer window: the user picks a folder and shortcut options, and Install runs
 * Installer.Install on a worker thread with a cancellation token. The install's progress callback
 * posts updates back to the UI thread. Status text goes through Say, which also raises a
 * live-region change so a screen reader announces it. Two fields carry state between clicks:
 * _cancel lets the Cancel button stop a running install instead of closing the window, and
 * _installed turns Install into Play and Cancel into Close once extraction succeeds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JALROVIK.Setup;

/// <summary>
/// The window blind users install through. No graphic conveys anything that is not also said in
/// text.
/// </summary>
internal sealed class SetupForm : Form
{
    /// <summary>
    /// Null before any install, non-null while one runs or after it was stopped, and set back to
    /// null on a failure; Close_Click only cancels while it is non-null and not yet cancelled.
    /// </summary>
    private CancellationTokenSource? _cancel;
    /// <summary>
    /// Set only after Installer.Install returns without throwing; from then on Install launches the
    /// game and Cancel closes the window.
    /// </summary>
    private bool _installed;

    private readonly TextBox _folder = new();
    private readonly CheckBox _desktop = new();
    private readonly CheckBox _startMenu = new();
    private readonly Button _browse = new();
    private readonly Button _install = new();
    private readonly Button _close = new();
    private readonly ProgressBar _progress = new();
    private readonly Label _status = new();
    private readonly Label _intro = new();

    internal SetupForm()
    {
        Text = "Install Football Director";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(620, 330);
        Font = new Font("Segoe UI", 10);
        AutoScaleMode = AutoScaleMode.Font;

        _intro.Text =
            "Football Director is an accessible football management game. " +
            "This will unpack it onto your computer. Nothing else is installed, and no account is needed.";
        _intro.SetBounds(16, 14, 588, 48);

        var folderLabel = new Label { Text = "&Install into:", AutoSize = true };
        folderLabel.SetBounds(16, 76, 120, 20);

        // Prefers the folder of an existing install, so reinstalling goes to the same place, and
        // falls back to the default when InstalledDirectory returns null.
        _folder.Text = Installer.InstalledDirectory() ?? Installer.DefaultInstallDirectory;
        _folder.SetBounds(16, 98, 470, 26);
        _folder.AccessibleName = "Install into which folder";

        _browse.Text = "B&rowse...";
        _browse.SetBounds(496, 97, 108, 28);
        _browse.AccessibleName = "Browse for an install folder";
        _browse.Click += Browse_Click;

        _desktop.Text = "Put a shortcut on the &desktop";
        _desktop.Checked = true;
        _desktop.AutoSize = true;
        _desktop.SetBounds(16, 138, 400, 24);

        _startMenu.Text = "Add it to the &Start menu";
        _startMenu.Checked = true;
        _startMenu.AutoSize = true;
        _startMenu.SetBounds(16, 166, 400, 24);

        _progress.SetBounds(16, 206, 588, 22);
        // A maximum of 1000 matches the thousandths computed from the progress fraction in
        // Install_Click.
        _progress.Maximum = 1000;
        _progress.AccessibleName = "Installation progress";

        _status.SetBounds(16, 234, 588, 40);
        _status.Text = "Ready to install.";
        _status.AccessibleName = "Status";

        _install.Text = "&Install";
        _install.SetBounds(372, 284, 110, 32);
        _install.AccessibleName = "Install Football Director";
        _install.Click += Install_Click;

        _close.Text = "Ca&ncel";
        _close.SetBounds(494, 284, 110, 32);
        _close.AccessibleName = "Cancel and close";
        _close.Click += Close_Click;

        Controls.AddRange(new Control[] { _intro, folderLabel, _folder, _browse,
                                          _desktop, _startMenu, _progress, _status, _install, _close });
        // Enter presses Install and Escape presses Cancel, which Close_Click turns into stopping a
        // running install.
        AcceptButton = _install;
        CancelButton = _close;
        ActiveControl = _install;
    }

    private void Browse_Click(object? sender, EventArgs e)
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Choose where to install Football Director",
            SelectedPath = Directory.Exists(_folder.Text) ? _folder.Text : Installer.DefaultInstallDirectory,
        };
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            _folder.Text = dialog.SelectedPath;
        }
    }

    private void Close_Click(object? sender, EventArgs e)
    {
        // SetBusy leaves Cancel enabled, so during an install the first press only requests
        // cancellation; a later press closes once the token is cancelled or the install has
        // finished.
        if (_cancel is { IsCancellationRequested: false } && !_installed)
        {
            _cancel.Cancel();
            Say("Stopping...");
            return;
        }
        Close();
    }

    private async void Install_Click(object? sender, EventArgs e)
    {
        if (_installed)
        {
            Program.Launch(_folder.Text.Trim());
            Close();
            return;
        }

        var options = new InstallOptions(_folder.Text.Trim(), _desktop.Checked, _startMenu.Checked);
        // Locks the inputs so the folder and shortcut choices captured above cannot be edited
        // mid-install.
        SetBusy(true);

        _cancel = new CancellationTokenSource();
        var token = _cancel.Token;
        try
        {
            long size = Installer.PayloadSize();
            // Integer division truncates, so a payload of 45,600,000 shows as 45 MB.
            Say($"Unpacking {size / 1_000_000L} MB. This takes a few seconds.");

            // The extraction runs on a thread of its own so the window stays responsive, and the
            // progress bar is only nudged every 1 000th of the way because each change notifies an
            // assistive technology.
            int lastReported = -1;
            int lastSpoken = 0;
            await Task.Run(() =>
            {
                new Installer().Install(options, fraction =>
                {
                    // Example: a fraction of 0.4567 gives 456; a repeat of the same thousandth
                    // returns early, so only changed values are posted to the UI thread.
                    int thousandths = (int)Math.Truncate(fraction * 1000);
                    if (thousandths == lastReported)
                    {
                        return;
                    }
                    lastReported = thousandths;
                    // The control is updated through BeginInvoke because this callback runs inside
                    // Task.Run, off the UI thread, and posting avoids making the worker wait for
                    // the window.
                    BeginInvoke(new Action(() =>
                    {
                        // Math.Min keeps a fraction above 1 from setting a value past the bar's
                        // maximum.
                        _progress.Value = Math.Min(_progress.Maximum, thousandths);
                        // Only speak progress every ten per cent so it does not interrupt what
                        // the reader is doing.
                        int percent = thousandths / 10;
                        // Tracing 456: percent 45 is not a multiple of ten, so nothing is spoken;
                        // 300 gives 30, spoken once because lastSpoken then becomes 30. Starting
                        // lastSpoken at 0 means 0 per cent is never said.
                        if (percent % 10 == 0 && percent > lastSpoken)
                        {
                            lastSpoken = percent;
                            Say($"{percent} per cent.", andProgress: true);
                        }
                    }));
                }, token);
            }, token);

            // Reached only if the install finished without throwing; the bar is forced full in
            // case the last reported fraction was below 1.
            _installed = true;
            _progress.Value = _progress.Maximum;
            // Only the desktop shortcut is mentioned; the Start menu choice adds nothing to the
            // message.
            string shortcuts = _desktop.Checked ? " There is a shortcut on your desktop." : string.Empty;
            Say("Football Director is installed." + shortcuts + " Press Play to start it.");

            _install.Text = "&Play";
            _install.AccessibleName = "Play Football Director now";
            _close.Text = "&Close";
            _close.AccessibleName = "Close the installer";
            SetBusy(false);
            // Focus moves to Play so the next Enter or Space starts the game.
            _install.Focus();
        }
        catch (OperationCanceledException)
        {
            // _cancel stays set and already cancelled, so the next Cancel press closes the window,
            // while a new Install creates a fresh source.
            Say("Installation stopped. Nothing was left behind.");
            SetBusy(false);
            _progress.Value = 0;
        }
        catch (Exception ex)
        {
            Say("Could not install: " + ex.Message);
            // Clearing it means the next Cancel press closes the window rather than trying to
            // cancel.
            _cancel = null;
            SetBusy(false);
            _progress.Value = 0;
        }
    }

    /// <summary>
    /// _close is not touched here, which is what keeps Cancel usable while an install runs.
    /// </summary>
    private void SetBusy(bool busy)
    {
        _folder.Enabled = !busy;
        _browse.Enabled = !busy;
        _desktop.Enabled = !busy;
        _startMenu.Enabled = !busy;
        _install.Enabled = !busy;
        UseWaitCursor = busy;
    }

    /// <summary>Says something, and on Windows tells a screen reader the text changed.</summary>
    private void Say(string text, bool andProgress = false)
    {
        _status.Text = text;
        // The text is mirrored into AccessibleDescription before the live-region event is raised
        // for the label.
        _status.AccessibleDescription = text;
        Program.RaiseLiveRegionChanged(_status);
    }

    /// <summary>
    /// Reapplies the status label's accessible role and name once the window is first displayed,
    /// after the constructor has run.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        _status.AccessibleRole = AccessibleRole.StaticText;
        _status.AccessibleName = "Status";
    }
}
