/*
 * Finds SonoBus.exe by building an ordered list of candidate paths and returning the first that
 * exists on disk. Candidates come from the App Paths registration, then uninstall entries in the
 * 64- and 32-bit registry views of the machine and user hives, then three default install folders.
 * Nothing is cached, so every call repeats the registry scan, and each result, found or not, is
 * logged.
 */
using Microsoft.Win32;

namespace WelviNo.Launcher.Services;

internal sealed class SonoBusLocator
{
    private readonly FileLogger _logger;

    public SonoBusLocator(FileLogger logger)
    {
        _logger = logger;
    }

    public string? FindExecutable()
    {
        // List order sets priority: registry data first, default folders last; null entries from
        // lookups that found nothing are filtered out below.
        var candidates = new List<string?>();

        candidates.Add(ReadAppPath());
        candidates.Add(ReadUninstallLocation(RegistryHive.LocalMachine, RegistryView.Registry64));
        candidates.Add(ReadUninstallLocation(RegistryHive.LocalMachine, RegistryView.Registry32));
        candidates.Add(ReadUninstallLocation(RegistryHive.CurrentUser, RegistryView.Registry64));
        candidates.Add(ReadUninstallLocation(RegistryHive.CurrentUser, RegistryView.Registry32));
        candidates.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SonoBus", "SonoBus.exe"));
        candidates.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "SonoBus", "SonoBus.exe"));
        candidates.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "SonoBus", "SonoBus.exe"));

        foreach (var candidate in candidates.Where(p => !string.IsNullOrWhiteSpace(p)))
        {
            if (File.Exists(candidate!))
            {
                _logger.Info($"SonoBus found at: {candidate}");
                return candidate;
            }
        }

        _logger.Info("SonoBus was not found in known locations.");
        return null;
    }

    /// <summary>
    /// Returns the default value of the App Paths key as it stands; whether that file exists is
    /// checked by FindExecutable.
    /// </summary>
    private static string? ReadAppPath()
    {
        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\SonoBus.exe");
        var value = key?.GetValue(null)?.ToString();
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value;
    }

    /// <summary>
    /// Walks every uninstall entry whose DisplayName contains "SonoBus", case-insensitively, and
    /// returns the first whose InstallLocation or DisplayIcon leads to an existing file; any
    /// registry error ends the scan with null.
    /// </summary>
    private static string? ReadUninstallLocation(RegistryHive hive, RegistryView view)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            using var root = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            if (root is null)
            {
                return null;
            }

            foreach (var subKeyName in root.GetSubKeyNames())
            {
                using var key = root.OpenSubKey(subKeyName);
                var displayName = key?.GetValue("DisplayName")?.ToString();
                if (displayName is null || !displayName.Contains("SonoBus", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var installLocation = key?.GetValue("InstallLocation")?.ToString();
                if (!string.IsNullOrWhiteSpace(installLocation))
                {
                    // InstallLocation names a folder, so the executable name is appended to it.
                    var candidate = Path.Combine(installLocation, "SonoBus.exe");
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }

                var displayIcon = key?.GetValue("DisplayIcon")?.ToString();
                if (!string.IsNullOrWhiteSpace(displayIcon))
                {
                    // DisplayIcon may carry an icon index after a comma; for example
                    // C:\Apps\SonoBus\SonoBus.exe,0 becomes C:\Apps\SonoBus\SonoBus.exe, and
                    // surrounding quotes on the whole value are stripped first.
                    var candidate = displayIcon.Trim('"').Split(',')[0];
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
        }
        catch
        {
            // Registry scans are best effort.
        }

        return null;
    }
}
