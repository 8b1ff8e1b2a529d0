/*
 * Holds launcher configuration with built-in defaults and loads overrides from
 * launcher-settings.json beside the executable. A missing, unreadable or invalid file, or one that
 * deserializes to null, yields the defaults.
 */
namespace WelviNo.Launcher.Services;

internal sealed class LauncherSettings
{
    public string SonoBusInstallerUrl { get; set; } =
        "https://www.sonobus.net/releases/sonobus-1.7.2-win.exe";

    public string SonoBusVersion { get; set; } = "1.7.2";
    public string DefaultServer { get; set; } = "aoo.sonobus.net";

    public string WelviNoBaseUrl { get; set; } = "https://app.welvino.example";
    public string LauncherExchangeUrl { get; set; } = "https://app.welvino.example/api/launcher/exchange";

    public string JoinStrategy { get; set; } = "ExecutableArgumentThenWebLink";

    public static LauncherSettings Load()
    {
        try
        {
            var configPath = Path.Combine(AppContext.BaseDirectory, "launcher-settings.json");
            if (!File.Exists(configPath))
            {
                return new LauncherSettings();
            }

            var json = File.ReadAllText(configPath);
            // Properties absent from the JSON keep their initializer values, because the
            // deserializer sets only the properties that appear in the document.
            return System.Text.Json.JsonSerializer.Deserialize<LauncherSettings>(
                json,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                ?? new LauncherSettings();
        }
        catch
        {
            return new LauncherSettings();
        }
    }
}
