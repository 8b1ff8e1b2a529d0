/*
 * Appends timestamped, level-tagged lines to a per-day log file under the user's local application
 * data folder, then raises MessageWritten with the same line so a listener such as a UI can mirror
 * the log.
 */
namespace WelviNo.Launcher.Services;

internal sealed class FileLogger
{
    private readonly object _sync = new();

    public event Action<string>? MessageWritten;

    public string LogPath { get; }

    public FileLogger()
    {
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WelviNo",
            "Launcher",
            "Logs");

        Directory.CreateDirectory(directory);
        // The date stamp is taken once here, so a logger that keeps running past midnight goes on
        // appending to the file named for the day it was created.
        LogPath = Path.Combine(directory, $"launcher-{DateTime.Now:yyyyMMdd}.log");
    }

    public void Info(string message) => Write("INFO", message);
    public void Error(string message) => Write("ERROR", message);

    private void Write(string level, string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
        // The lock serialises appends from concurrent callers in this process; the event is raised
        // outside it, so a slow handler cannot hold up other writers.
        lock (_sync)
        {
            File.AppendAllText(LogPath, line + Environment.NewLine);
        }

        MessageWritten?.Invoke(line);
    }
}
