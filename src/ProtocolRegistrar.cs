using Microsoft.Win32;

namespace WelviNo.Launcher.Services;

internal sealed class ProtocolRegistrar
{
    private readonly FileLogger _logger;

    public ProtocolRegistrar(FileLogger logger)
    {
        _logger = logger;
    }

    public void RegisterCurrentExecutable()
    {
        var executable = Environment.ProcessPath
            ?? throw new InvalidOperationException("The launcher executable path is unavailable.");

        using var protocol = Registry.CurrentUser.CreateSubKey(@"Software\Classes\welvino");
        protocol.SetValue(null, "URL:WelviNo Launcher");
        // The empty "URL Protocol" value is what marks this key as a URL scheme to the Windows
        // shell.
        protocol.SetValue("URL Protocol", string.Empty);

        using var icon = protocol.CreateSubKey("DefaultIcon");
        icon.SetValue(null, $"\"{executable}\",0");

        using var command = protocol.CreateSubKey(@"shell\open\command");
        // The shell substitutes the full link for %1; quoting keeps both the path and the link
        // whole when they contain spaces.
        command.SetValue(null, $"\"{executable}\" \"%1\"");
        _logger.Info($"Registered welvino:// protocol for {executable}");
    }

    public bool IsRegistered()
    {
        using var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\welvino\shell\open\command");
        var value = key?.GetValue(null) as string;
        // Counts as registered when the command string contains WelviNo.Launcher,
        // case-insensitively; it is not compared with the current executable's path.
        return value?.Contains("WelviNo.Launcher", StringComparison.OrdinalIgnoreCase) == true;
    }
}
