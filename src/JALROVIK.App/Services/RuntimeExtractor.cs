namespace JALROVIK.App.Services;

using System.Reflection;
using System.Threading;

public static class RuntimeExtractor
{
    private static string? _runtimeRoot;
    private const string MutexName = "Global\\FM26RuntimeExtractor";
    private const string PythonEmbedResource = "runtime/python-embed.zip";

    public static string GetRuntimeRoot()
    {
        // Cached per process, so the version check and extraction run at most once on success.
        if (_runtimeRoot is not null)
        {
            return _runtimeRoot;
        }

        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var runtimeDir = Path.Combine(localAppData, "JALROVIK", "runtime");
        ExtractIfNeeded(runtimeDir);
        _runtimeRoot = runtimeDir;
        return _runtimeRoot;
    }

    private static void ExtractIfNeeded(string runtimeDir)
    {
        // The name is machine-wide, so two app instances can't extract into the same folder at the
        // same time.
        using var extractionMutex = new Mutex(false, MutexName);
        extractionMutex.WaitOne();
        try
        {
            ExtractIfNeededCore(runtimeDir);
        }
        finally
        {
            extractionMutex.ReleaseMutex();
        }
    }

    private static void ExtractIfNeededCore(string runtimeDir)
    {
        var asm = Assembly.GetExecutingAssembly();
        var version = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? asm.GetName().Version?.ToString() ?? "0.0.0";

        var versionFile = Path.Combine(runtimeDir, ".version");
        if (Directory.Exists(runtimeDir) && File.Exists(versionFile))
        {
            try
            {
                if (File.ReadAllText(versionFile).Trim() == version)
                {
                    // The stamp matches, so the files already on disk are kept.
                    return; // Already extracted at this version — skip.
                }
            }
            catch (IOException) { /* corrupt; fall through and re-extract */ }
            catch (UnauthorizedAccessException) { /* retry next run */ }
        }

        // Wipe any stale runtime so an upgrade doesn't keep old pack scripts around.
        if (Directory.Exists(runtimeDir))
        {
            try
            {
                // A failed delete is tolerated because FileMode.Create below overwrites each file
                // anyway; files not in this build may stay behind.
                Directory.Delete(runtimeDir, recursive: true);
            }
            catch (IOException)
            {
                // A concurrent process may hold files. Fall through; we'll extract over it.
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied — will retry on next launch.
            }
        }

        foreach (var resName in asm.GetManifestResourceNames())
        {
            if (!resName.StartsWith("runtime/", StringComparison.Ordinal))
            {
                continue;
            }

            // The embedded interpreter is a zip, not a loose runtime file: it ships as one stream
            // and is inflated into a self-contained python/ folder that BackendHostClient finds and the .pth
            // shim makes `import jalrovik_paths` resolve. Treating it as a plain file would leave the
            // interpreter locked inside a zip it can't execute from.
            if (resName == PythonEmbedResource)
            {
                ExtractPythonInterpreter(asm, runtimeDir);
                continue;
            }

            // Resource names use '/', mapped to the platform separator. Example:
            // "runtime/scripts/a.py" becomes scripts\a.py under the runtime folder.
            var relativePath = resName.Substring("runtime/".Length).Replace('/', Path.DirectorySeparatorChar);
            var targetPath = Path.Combine(runtimeDir, relativePath);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
                using var source = asm.GetManifestResourceStream(resName) ?? throw new InvalidOperationException($"Embedded resource not found: {resName}");
                using var target = new FileStream(targetPath, FileMode.Create, FileAccess.Write);
                source.CopyTo(target);
            }
            catch (Exception e)
            {
                // Any failure stops the run before the stamp is written, so the next launch
                // extracts again.
                throw new InvalidOperationException($"Failed to extract runtime file '{relativePath}': {e.Message}", e);
            }
        }

        // Written last, so an interrupted extraction has no stamp and is redone next time.
        File.WriteAllText(versionFile, version);
    }

    /// <summary>Extracts the embedded Python interpreter zip into a python/ folder under runtimeDir.</summary>
    private static void ExtractPythonInterpreter(Assembly asm, string runtimeDir)
    {
        var pythonDir = Path.Combine(runtimeDir, "python");
        if (Directory.Exists(pythonDir))
        {
            try
            {
                Directory.Delete(pythonDir, recursive: true);
            }
            catch (IOException) { /* concurrent process holds files */ }
            catch (UnauthorizedAccessException) { /* retry next run */ }
        }

        using var source = asm.GetManifestResourceStream(PythonEmbedResource)
            ?? throw new InvalidOperationException("Embedded Python interpreter not found.");
        // A unique temp name per call, so a leftover file from an earlier run is never reused.
        var zipPath = Path.Combine(Path.GetTempPath(), $"jalrovik-python-{Guid.NewGuid():N}.zip");
        try
        {
            using (var target = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
            {
                source.CopyTo(target);
            }
            // overwriteFiles covers a python folder the delete above could not remove.
            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, pythonDir, overwriteFiles: true);
        }
        finally
        {
            // The temp zip is removed even if extraction fails; a delete error is ignored so it
            // can't hide the real exception.
            try { File.Delete(zipPath); } catch { /* best effort */ }
        }

        // The embeddable Windows package ships a python3X._pth file that takes ISOLATED precedence
        // over PYTHONPATH, silently ignoring the .pth shim JALROVIK.App drops in scripts/ that makes
        // `import jalrovik_paths` resolve. Removing it reverts to the normal site-packages search path.
        foreach (var pthFile in Directory.GetFiles(pythonDir, "*._pth"))
        {
            try { File.Delete(pthFile); } catch { /* best effort */ }
        }
    }
}
