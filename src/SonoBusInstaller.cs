/*
 * Ensures SonoBus is present, downloading and running its installer only after the user agrees. If
 * a fresh locator search fails, it asks with a Yes/No dialog, streams the configured installer URL
 * into the temp folder, runs it elevated, waits for it to exit and searches again. The result is
 * the executable path or null; failures are logged and shown in a dialog rather than thrown.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Windows.Forms;

namespace WelviNo.Launcher.Services;

internal sealed class SonoBusInstaller
{
    /// <summary>
    /// No timeout is set, so HttpClient's default timeout applies to the download.
    /// </summary>
    private readonly HttpClient _httpClient = new();
    private readonly LauncherSettings _settings;
    private readonly SonoBusLocator _locator;
    private readonly FileLogger _logger;

    public SonoBusInstaller(LauncherSettings settings, SonoBusLocator locator, FileLogger logger)
    {
        _settings = settings;
        _locator = locator;
        _logger = logger;
    }

    public async Task<string?> EnsureInstalledAsync(IWin32Window owner)
    {
        var existing = _locator.FindExecutable();
        if (existing is not null)
        {
            return existing;
        }

        var result = MessageBox.Show(
            owner,
            $"SonoBus {_settings.SonoBusVersion} is required for WelviNo audio.\n\nDownload the official SonoBus installer now?",
            "Install SonoBus",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        if (result != DialogResult.Yes)
        {
            _logger.Info("User declined SonoBus installation.");
            return null;
        }

        // The file name is fixed by the configured version, so File.Create overwrites any earlier
        // download with the same name.
        var installerPath = Path.Combine(Path.GetTempPath(), $"sonobus-{_settings.SonoBusVersion}-win.exe");

        try
        {
            _logger.Info($"Downloading SonoBus from {_settings.SonoBusInstallerUrl}");
            // ResponseHeadersRead returns once the headers arrive, letting the body be streamed to
            // disk instead of buffered in memory first.
            using var response = await _httpClient.GetAsync(_settings.SonoBusInstallerUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            // This inner block closes the output file before the installer is started, so the
            // download is fully flushed and no handle to it stays open while it runs.
            using (var input = await response.Content.ReadAsStreamAsync())
            {
                using var output = File.Create(installerPath);
                await input.CopyToAsync(output);
            }

            _logger.Info($"SonoBus installer saved to {installerPath}");

            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = installerPath,
                UseShellExecute = true,
                Verb = "runas"
            }) ?? throw new InvalidOperationException("Windows did not start the SonoBus installer.");

            await process.WaitForExitAsync();
            // The exit code is only logged; success is judged by whether the executable can be
            // found afterwards.
            _logger.Info($"SonoBus installer exited with code {process.ExitCode}.");

            var executable = _locator.FindExecutable();
            if (executable is null)
            {
                MessageBox.Show(
                    owner,
                    "The installer finished, but WelviNo could not locate SonoBus.\n\nUse the Locate SonoBus button to select SonoBus.exe manually.",
                    "SonoBus not found",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            return executable;
        }
        catch (Exception ex)
        {
            _logger.Error($"SonoBus installation failed: {ex}");
            MessageBox.Show(
                owner,
                "SonoBus could not be downloaded or installed.\n\n" + ex.Message,
                "Installation failed",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return null;
        }
    }
}
