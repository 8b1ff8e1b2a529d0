/*
 * Persists a single "first run finished" flag as a small JSON file under local application data.
 * IsCompleted reads it and treats a missing, unreadable or malformed file as not completed, while
 * MarkCompleted overwrites the file with the flag and a UTC timestamp.
 */
using System.Text.Json.Serialization;

namespace WelviNo.Launcher.Services;

internal sealed class FirstRunState
{
    private readonly string _stateFile;

    /// <summary>
    /// Shape of the JSON document; only Completed is consulted when reading it back.
    /// </summary>
    private sealed class StateFile
    {
        public bool Completed { get; set; }
        public DateTime? CompletedAtUtc { get; set; }
    }

    public FirstRunState()
    {
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WelviNo",
            "Launcher");

        Directory.CreateDirectory(directory);
        _stateFile = Path.Combine(directory, "first-run.json");
    }

    public bool IsCompleted()
    {
        try
        {
            if (!File.Exists(_stateFile))
            {
                return false;
            }

            var state = System.Text.Json.JsonSerializer.Deserialize<StateFile>(File.ReadAllText(_stateFile));
            // A file holding a literal JSON null deserializes to null, so it also counts as not
            // completed.
            return state?.Completed == true;
        }
        catch
        {
            return false;
        }
    }

    public void MarkCompleted()
    {
        var state = new StateFile
        {
            Completed = true,
            CompletedAtUtc = DateTime.UtcNow
        };

        // Unlike IsCompleted, this write catches nothing, so an I/O failure reaches the caller.
        File.WriteAllText(_stateFile, System.Text.Json.JsonSerializer.Serialize(state, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = true
        }));
    }
}
