/*
 * Runs the installer and uninstaller inside a fresh temporary root for each test. The constructor
 * points Installer's desktop and start-menu folders into that root, and Dispose deletes it.
 * Install takes options, a progress callback and a cancellation token. The tests check the
 * unpacked files, progress ending at 1.0, the shortcuts and the recorded folder. They also check
 * that a cancel removes only what that run created, and that Uninstall leaves the user's own files
 * and career data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace JALROVIK.Setup.Tests;

public sealed class InstallerTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "fd-setup-" + Guid.NewGuid().ToString("N"));

    public InstallerTests()
    {
        // These are static, so each test's constructor resets them to that test's own root.
        Installer.DesktopDirectory = Path.Combine(_root, "Desktop");
        Installer.StartMenuDirectory = Path.Combine(_root, "Programs");
    }

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, recursive: true);
    }

    private string Folder => Path.Combine(_root, "Games", "Football Director");

    [Fact]
    public void Install_unpacks_the_payload_writes_shortcuts_and_records_the_folder()
    {
        var reported = new List<double>();
        new Installer().Install(new InstallOptions(Folder, true, true), reported.Add, CancellationToken.None);

        Assert.True(File.Exists(Path.Combine(Folder, "JALROVIK.App.exe")));
        // The runtime file is 4000 bytes, and together with the executable it must add up to
        // PayloadSize.
        Assert.Equal(4000, new FileInfo(Path.Combine(Folder, "runtime", "backend.txt")).Length);
        // The final progress report must be 1.0, the whole payload.
        Assert.Equal(1.0, reported[reported.Count - 1]);
        Assert.Equal(Installer.PayloadSize(), new FileInfo(Path.Combine(Folder, "runtime", "backend.txt")).Length
            + new FileInfo(Path.Combine(Folder, "JALROVIK.App.exe")).Length);
        string shortcut = File.ReadAllText(Path.Combine(_root, "Desktop", "Football Director.url"));
        Assert.Contains("JALROVIK.App.exe", shortcut);
        Assert.True(File.Exists(Path.Combine(_root, "Programs", "Football Director.url")));
        Assert.Equal(Path.GetFullPath(Folder), Installer.InstalledDirectory());
        // Uninstall also clears the recorded folder, which InstalledDirectory would otherwise keep
        // returning.
        Installer.Uninstall(null);
    }

    [Fact]
    public void Cancel_midway_removes_only_what_it_created()
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "JALROVIK.App.exe"), "earlier install");
        File.WriteAllText(Path.Combine(Folder, "notes.txt"), "the user's");
        using var cancel = new CancellationTokenSource();
        // The callback cancels on the first progress report, so Install stops partway through and
        // throws.
        Assert.ThrowsAny<OperationCanceledException>(() =>
            new Installer().Install(new InstallOptions(Folder, true, true), _ => cancel.Cancel(), cancel.Token));

        // The older executable and the user's notes existed before this run and must survive the
        // rollback, while the runtime folder and shortcut it created must not.
        Assert.True(File.Exists(Path.Combine(Folder, "JALROVIK.App.exe")));
        Assert.True(File.Exists(Path.Combine(Folder, "notes.txt")));
        Assert.False(Directory.Exists(Path.Combine(Folder, "runtime")));
        Assert.False(File.Exists(Path.Combine(_root, "Desktop", "Football Director.url")));
    }

    [Fact]
    public void Uninstall_removes_the_games_files_and_shortcuts_but_keeps_the_users_files()
    {
        new Installer().Install(new InstallOptions(Folder, true, true), _ => { }, CancellationToken.None);
        string notes = Path.Combine(Folder, "notes.txt");
        File.WriteAllText(notes, "the user's");
        // Career files live in local application data, outside the install folder, and Uninstall
        // must leave them. The finally block deletes this test's file even if an assertion fails.
        string careers = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JALROVIK");
        Directory.CreateDirectory(careers);
        string career = Path.Combine(careers, "uninstall-test-career.json");
        File.WriteAllText(career, "{}");
        try
        {
            Installer.Uninstall(null);

            Assert.False(File.Exists(Path.Combine(Folder, "JALROVIK.App.exe")));
            Assert.False(Directory.Exists(Path.Combine(Folder, "runtime")));
            Assert.True(File.Exists(notes));
            Assert.False(File.Exists(Path.Combine(_root, "Desktop", "Football Director.url")));
            Assert.False(File.Exists(Path.Combine(_root, "Programs", "Football Director.url")));
            Assert.Null(Installer.InstalledDirectory());
            Assert.True(File.Exists(career));
        }
        finally
        {
            File.Delete(career);
        }
    }
}
