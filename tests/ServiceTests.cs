using System.Diagnostics;
using Microsoft.Win32;
using WelviNo.Launcher.Services;

namespace WelviNo.Launcher.Tests;

public class ServiceTests
{
    public ServiceTests() => _ = TestHome.DataFolder;

    [Fact]
    public void TokenLinkIsReadIntoATokenRequest()
    {
        var request = JoinRequest.FromProtocolLink("welvino://join?token=abc123", "aoo.sonobus.net")!;

        Assert.Equal("abc123", request.Token);
        Assert.Equal("aoo.sonobus.net", request.Server);
    }

    [Fact]
    public void DirectLinkGivesTheEscapedSonoBusLink()
    {
        var request = JoinRequest.FromProtocolLink("welvino://join?server=sb.example.net:10998&room=Late%20Trains&password=brass%26keys", "aoo.sonobus.net")!;
        Assert.Null(request.Token);
        Assert.Equal("https://go.sonobus.net/sblaunch?s=sb.example.net%3A10998&g=Late%20Trains&p=brass%26keys", request.ToSonoBusWebLink());

        var open = JoinRequest.FromProtocolLink("welvino://join?room=jam&password=", "aoo.sonobus.net")!;
        Assert.Equal("https://go.sonobus.net/sblaunch?s=aoo.sonobus.net&g=jam", open.ToSonoBusWebLink());
    }

    [Fact]
    public void RegistrarWritesTheProtocolKeyAndOpenCommand()
    {
        new ProtocolRegistrar(new FileLogger()).RegisterCurrentExecutable();

        using var protocol = Registry.CurrentUser.OpenSubKey(@"Software\Classes\welvino")!;
        Assert.Equal(string.Empty, protocol.GetValue("URL Protocol"));
        using var command = protocol.OpenSubKey(@"shell\open\command")!;
        Assert.Equal($"\"{Process.GetCurrentProcess().MainModule!.FileName}\" \"%1\"", command.GetValue(null));
    }

    [Fact]
    public void FirstRunIsCompletedOnceMarked()
    {
        Assert.False(new FirstRunState().IsCompleted());

        new FirstRunState().MarkCompleted();

        Assert.True(new FirstRunState().IsCompleted());
    }

    [Fact]
    public void SettingsAreReadFromTheFileBesideTheProgram()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "launcher-settings.json");
        try
        {
            File.WriteAllText(path, "{ \"defaultServer\": \"sb.example.net\" }");
            var settings = LauncherSettings.Load();
            Assert.Equal("sb.example.net", settings.DefaultServer);
            Assert.Equal("https://app.welvino.example/api/launcher/exchange", settings.LauncherExchangeUrl);

            File.WriteAllText(path, "{ not json");
            Assert.Equal("aoo.sonobus.net", LauncherSettings.Load().DefaultServer);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void LoggerWritesTheDailyFileAndRaisesTheLine()
    {
        var logger = new FileLogger();
        string? raised = null;
        logger.MessageWritten += line => raised = line;

        logger.Error("exchange failed");

        Assert.EndsWith("[ERROR] exchange failed", raised);
        Assert.Equal($"launcher-{DateTime.Now:yyyyMMdd}.log", Path.GetFileName(logger.LogPath));
        Assert.Equal(raised, File.ReadAllLines(logger.LogPath).Last());
    }

    [Fact]
    public void LocatorFindsSonoBusInTheUserProgramsFolder()
    {
        var expected = Path.Combine(TestHome.DataFolder, "Programs", "SonoBus", "SonoBus.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(expected)!);
        File.WriteAllText(expected, string.Empty);

        Assert.Equal(expected, new SonoBusLocator(new FileLogger()).FindExecutable());
    }
}
