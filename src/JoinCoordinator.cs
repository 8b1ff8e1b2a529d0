/*
 * Turns a join request into a running SonoBus session. JoinAsync first swaps any token for server,
 * room and password by posting it to the configured exchange endpoint. It then picks an executable
 * from the caller's choice, the locator or the installer, in that order. It copies the built join
 * link to the clipboard and starts the executable with the link as its argument, falling back to
 * letting the shell open the link itself. Every outcome comes back as a JoinResult rather than an
 * exception, with details sent to the logger.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Forms;

namespace WelviNo.Launcher.Services;

internal sealed class JoinCoordinator
{
    /// <summary>
    /// When this 20-second timeout elapses during the token exchange, HttpClient throws
    /// TaskCanceledException, which ExchangeTokenAsync turns into its own timeout message.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly LauncherSettings _settings;
    private readonly SonoBusLocator _locator;
    private readonly SonoBusInstaller _installer;
    private readonly FileLogger _logger;

    public JoinCoordinator(LauncherSettings settings, SonoBusLocator locator, SonoBusInstaller installer, FileLogger logger)
    {
        _settings = settings;
        _locator = locator;
        _installer = installer;
        _logger = logger;
    }

    public async Task<JoinResult> JoinAsync(JoinRequest request, IWin32Window owner, string? manuallySelectedExecutable = null)
    {
        var resolvedRequest = request;

        // A token takes precedence: server, room and password on the incoming request are all
        // replaced by what the exchange returns.
        if (!string.IsNullOrWhiteSpace(request.Token))
        {
            var exchange = await ExchangeTokenAsync(request.Token);
            if (!exchange.Succeeded || exchange.Request is null)
            {
                return JoinResult.Fail(exchange.Message);
            }

            resolvedRequest = exchange.Request;
            _logger.Info($"Launcher token resolved to room '{resolvedRequest.Room}'.");
        }

        if (string.IsNullOrWhiteSpace(resolvedRequest.Room))
        {
            return JoinResult.Fail("A room name is required.");
        }

        var executablePath = manuallySelectedExecutable;
        // A manually chosen path is used only if it still exists on disk; otherwise discovery runs
        // as if none had been given.
        if (string.IsNullOrWhiteSpace(executablePath) || !File.Exists(executablePath))
        {
            executablePath = _locator.FindExecutable();
        }

        if (executablePath is null)
        {
            // EnsureInstalledAsync repeats the locator search before prompting, and returns null
            // when the user declines or the installation fails.
            executablePath = await _installer.EnsureInstalledAsync(owner);
        }

        if (executablePath is null)
        {
            return JoinResult.Fail("SonoBus is not installed or could not be located.");
        }

        var webLink = resolvedRequest.ToSonoBusWebLink();

        try
        {
            // Copying the link lets it be pasted into SonoBus by hand; a clipboard failure is only
            // logged and does not stop the launch.
            Clipboard.SetText(webLink);
            _logger.Info("Copied SonoBus join link to clipboard.");
        }
        catch (Exception ex)
        {
            _logger.Error($"Clipboard write failed: {ex.Message}");
        }

        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = executablePath,
                UseShellExecute = true
            };
            // The link is passed as one argument, so characters such as spaces in it do not split
            // it into several.
            startInfo.ArgumentList.Add(webLink);

            using var process = Process.Start(startInfo);
            // A null process here falls through to the web-link attempt below, just as an
            // exception does.
            if (process is not null)
            {
                _logger.Info("Started SonoBus with the resolved WelviNo room link.");
                // Success is reported only after a 1.8-second wait following process start.
                await Task.Delay(1800);
                return JoinResult.Success(webLink, executablePath, "SonoBus opened with the WelviNo room information.");
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Direct SonoBus launch failed: {ex}");
        }

        try
        {
            // Fallback: with shell execute the link itself is the file name, so Windows hands it
            // to whatever handler is registered for its scheme; success means only that the shell
            // accepted it.
            Process.Start(new ProcessStartInfo
            {
                FileName = webLink,
                UseShellExecute = true
            });

            _logger.Info("Opened the official SonoBus launch link.");
            // The executable path found earlier is still reported, even though this branch does
            // not start it directly.
            return JoinResult.Success(webLink, executablePath, "Windows opened the official SonoBus launch link.");
        }
        catch (Exception ex)
        {
            _logger.Error($"Web-link launch failed: {ex}");
            return JoinResult.Fail("SonoBus could not be launched. See the launcher log for details.");
        }
    }

    /// <summary>
    /// Never throws: HTTP error statuses, malformed JSON, timeouts and any other exception all
    /// become a failed TokenExchangeResult carrying a user-facing message.
    /// </summary>
    private async Task<TokenExchangeResult> ExchangeTokenAsync(string token)
    {
        try
        {
            _logger.Info($"Exchanging launcher token with {_settings.LauncherExchangeUrl}");

            // The request body is a JSON object with a single token property, for example
            // {"token":"abc"}.
            using var response = await _httpClient.PostAsJsonAsync(_settings.LauncherExchangeUrl, new { token });
            var json = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                string message;
                try
                {
                    // On an error status the body's error field is preferred; if it is absent or
                    // the body is not JSON, the numeric status is used, e.g. "Token exchange
                    // failed with status 404."
                    message = JsonSerializer.Deserialize<ApiError>(json, JsonOptions())?.Error
                        ?? $"Token exchange failed with status {(int)response.StatusCode}.";
                }
                catch
                {
                    message = $"Token exchange failed with status {(int)response.StatusCode}.";
                }

                _logger.Error($"Launcher token exchange failed: {message}");
                return TokenExchangeResult.Fail(message);
            }

            var exchange = JsonSerializer.Deserialize<ExchangeResponse>(json, JsonOptions());
            // Only server and room are required; the response's Success flag and session fields
            // are not checked.
            if (exchange is null || string.IsNullOrWhiteSpace(exchange.Server) || string.IsNullOrWhiteSpace(exchange.Room))
            {
                return TokenExchangeResult.Fail("WelviNo returned incomplete room information.");
            }

            return TokenExchangeResult.Success(new JoinRequest(
                exchange.Server,
                exchange.Room,
                string.IsNullOrWhiteSpace(exchange.Password) ? null : exchange.Password));
        }
        catch (TaskCanceledException)
        {
            return TokenExchangeResult.Fail("WelviNo took too long to return the room information.");
        }
        catch (Exception ex)
        {
            _logger.Error($"Launcher token exchange error: {ex}");
            return TokenExchangeResult.Fail("WelviNo Desktop could not retrieve the room information.");
        }
    }

    /// <summary>
    /// Case-insensitive binding lets "room" and "Room" both map to the same property; a fresh
    /// options object is built on each call.
    /// </summary>
    private static JsonSerializerOptions JsonOptions() => new() { PropertyNameCaseInsensitive = true };
}

/// <summary>
/// JoinLink and ExecutablePath are filled only by Success; Fail leaves them null.
/// </summary>
internal sealed record JoinResult(bool Succeeded, string Message, string? JoinLink = null, string? ExecutablePath = null)
{
    public static JoinResult Success(string joinLink, string executablePath, string message) =>
        new(true, message, joinLink, executablePath);

    public static JoinResult Fail(string message) => new(false, message);
}

internal sealed record TokenExchangeResult(bool Succeeded, string Message, JoinRequest? Request = null)
{
    public static TokenExchangeResult Success(JoinRequest request) => new(true, "Token exchanged.", request);
    public static TokenExchangeResult Fail(string message) => new(false, message);
}

/// <summary>
/// Mirrors the exchange response JSON; only Server, Room and Password are used to build the join
/// request.
/// </summary>
internal sealed class ExchangeResponse
{
    public bool Success { get; set; }
    public string? SessionId { get; set; }
    public string? SessionTitle { get; set; }
    public string? BandName { get; set; }
    public string? Server { get; set; }
    public string? Room { get; set; }
    public string? Password { get; set; }
}

internal sealed class ApiError
{
    public string? Error { get; set; }
}
