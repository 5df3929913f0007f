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
        if (_runtimeRoot is not null)
        {
            return _runtimeRoot;
        }

        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var runtimeDir = System.IO.Path.Combine(localAppData, "JALROVIK", "runtime");
        ExtractIfNeeded(runtimeDir);
        _runtimeRoot = runtimeDir;
        return _runtimeRoot;
    }

    private static void ExtractIfNeeded(string runtimeDir)
    {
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

        var versionFile = System.IO.Path.Combine(runtimeDir, ".version");
        if (System.IO.Directory.Exists(runtimeDir) && System.IO.File.Exists(versionFile))
        {
            try
            {
                if (System.IO.File.ReadAllText(versionFile).Trim() == version)
                {
                    return; // Already extracted at this version — skip.
                }
            }
            catch (System.IO.IOException) { /* corrupt; fall through and re-extract */ }
            catch (UnauthorizedAccessException) { /* retry next run */ }
        }

        // Wipe any stale runtime so an upgrade doesn't keep old pack scripts around.
        if (System.IO.Directory.Exists(runtimeDir))
        {
            try
            {
                System.IO.Directory.Delete(runtimeDir, recursive: true);
            }
            catch (System.IO.IOException)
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

            var relativePath = resName.Substring("runtime/".Length).Replace('/', System.IO.Path.DirectorySeparatorChar);
            var targetPath = System.IO.Path.Combine(runtimeDir, relativePath);
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetPath)!);
                using var source = asm.GetManifestResourceStream(resName) ?? throw new InvalidOperationException($"Embedded resource not found: {resName}");
                using var target = new System.IO.FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                source.CopyTo(target);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to extract runtime file '{relativePath}': {e.Message}", e);
            }
        }

        System.IO.File.WriteAllText(versionFile, version);
    }

    /// <summary>Extracts the embedded Python interpreter zip into a python/ folder under runtimeDir.</summary>
    private static void ExtractPythonInterpreter(Assembly asm, string runtimeDir)
    {
        var pythonDir = System.IO.Path.Combine(runtimeDir, "python");
        if (System.IO.Directory.Exists(pythonDir))
        {
            try
            {
                System.IO.Directory.Delete(pythonDir, recursive: true);
            }
            catch (System.IO.IOException) { /* concurrent process holds files */ }
            catch (UnauthorizedAccessException) { /* retry next run */ }
        }

        using var source = asm.GetManifestResourceStream(PythonEmbedResource)
            ?? throw new InvalidOperationException("Embedded Python interpreter not found.");
        var zipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"jalrovik-python-{Guid.NewGuid():N}.zip");
        try
        {
            using (var target = new System.IO.FileStream(zipPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                source.CopyTo(target);
            }
            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, pythonDir);
        }
        finally
        {
            try { System.IO.File.Delete(zipPath); } catch { /* best effort */ }
        }

        // The embeddable Windows package ships a python3X._pth file that takes ISOLATED precedence
        // over PYTHONPATH, silently ignoring the .pth shim JALROVIK.App drops in scripts/ that makes
        // `import jalrovik_paths` resolve. Removing it reverts to the normal site-packages search path.
        foreach (var pthFile in System.IO.Directory.GetFiles(pythonDir, "*._pth"))
        {
            try { System.IO.File.Delete(pthFile); } catch { /* best effort */ }
        }
    }
}
