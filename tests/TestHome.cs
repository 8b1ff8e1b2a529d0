namespace WelviNo.Launcher.Tests;

// Points LocalApplicationData (XDG_DATA_HOME under Mono) at a fresh folder, so tests leave the user's own alone.
internal static class TestHome
{
    public static readonly string DataFolder = Create();

    private static string Create()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welvino-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        return folder;
    }
}
