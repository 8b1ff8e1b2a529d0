using WelviNo.Launcher.Services;
using WelviNo.Launcher.Stubs;

namespace WelviNo.Launcher.Tests;

// Joins through JoinCoordinator with the stand-ins as the hosts: the exchange server and SonoBus.
public class JoinTests
{
    private const string ExchangeUrl = "http://127.0.0.1:5081/api/launcher/exchange";
    private const string NoServerUrl = "http://127.0.0.1:5099/api/launcher/exchange";
    static JoinTests() => ExchangeServer.Start(5081);

    public JoinTests() => _ = TestHome.DataFolder;

    [Fact]
    public async Task TokenJoinStartsSonoBusWithTheExchangedRoom()
    {
        var sonoBus = CopySonoBus();

        var result = await Coordinator(ExchangeUrl).JoinAsync(new JoinRequest("", "", null) { Token = "rehearsal-7f3a" }, null!, sonoBus);

        const string link = "https://go.sonobus.net/sblaunch?s=aoo.sonobus.net&g=late-trains%20rehearsal&p=brass%26keys";
        Assert.True(result.Succeeded, result.Message);
        Assert.Equal(link, result.JoinLink);
        Assert.Equal(link, await StartedLinkAsync(sonoBus));
    }

    [Theory]
    [InlineData(ExchangeUrl, "unknown-token", "This launcher link is not valid or has expired.")]
    [InlineData(NoServerUrl, "rehearsal-7f3a", "WelviNo Desktop could not retrieve the room information.")]
    public async Task FailedExchangeEndsInItsMessage(string exchangeUrl, string token, string message)
    {
        var result = await Coordinator(exchangeUrl).JoinAsync(new JoinRequest("", "", null) { Token = token }, null!);

        Assert.False(result.Succeeded);
        Assert.Equal(message, result.Message);
    }

    [Fact]
    public async Task DirectJoinWithoutRoomIsRefused()
    {
        var request = JoinRequest.FromProtocolLink("welvino://join?server=sb.example.net", "aoo.sonobus.net")!;

        var result = await Coordinator(NoServerUrl).JoinAsync(request, null!);

        Assert.False(result.Succeeded);
        Assert.Equal("A room name is required.", result.Message);
    }

    [Fact]
    public async Task DirectJoinStartsSonoBusWithoutTheServer()
    {
        var sonoBus = CopySonoBus();

        var result = await Coordinator(NoServerUrl).JoinAsync(new JoinRequest("aoo.sonobus.net", "jam", null), null!, sonoBus);

        Assert.True(result.Succeeded, result.Message);
        Assert.Equal("https://go.sonobus.net/sblaunch?s=aoo.sonobus.net&g=jam", await StartedLinkAsync(sonoBus));
    }

    private static JoinCoordinator Coordinator(string exchangeUrl)
    {
        var logger = new FileLogger();
        var settings = new LauncherSettings { LauncherExchangeUrl = exchangeUrl };
        var locator = new SonoBusLocator(logger);
        return new JoinCoordinator(settings, locator, new SonoBusInstaller(settings, locator, logger), logger);
    }

    private static string CopySonoBus()
    {
        var folder = Directory.CreateDirectory(Path.Combine(TestHome.DataFolder, Guid.NewGuid().ToString("N"))).FullName;
        var executable = Path.Combine(folder, "SonoBus.exe");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "SonoBus.exe"), executable);
        return executable;
    }

    private static async Task<string> StartedLinkAsync(string sonoBus)
    {
        var links = Path.Combine(Path.GetDirectoryName(sonoBus)!, "sonobus-links.txt");
        for (var i = 0; i < 100 && !File.Exists(links); i++)
        {
            await Task.Delay(100);
        }

        return File.ReadAllText(links).Trim();
    }
}
