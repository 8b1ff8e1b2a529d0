namespace WelviNo.Launcher.Services;

internal sealed record JoinRequest(string Server, string Room, string? Password)
{
    public string? Token { get; init; }

    public string ToSonoBusWebLink()
    {
        var link = $"https://go.sonobus.net/sblaunch?s={Uri.EscapeDataString(Server)}&g={Uri.EscapeDataString(Room)}";
        return string.IsNullOrEmpty(Password) ? link : $"{link}&p={Uri.EscapeDataString(Password)}";
    }

    public static JoinRequest? FromProtocolLink(string link, string defaultServer)
    {
        if (!Uri.TryCreate(link, UriKind.Absolute, out var uri))
        {
            return null;
        }

        var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in uri.Query.TrimStart('?').Split('&'))
        {
            var parts = pair.Split(new[] { '=' }, 2);
            query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
        }

        string? Value(string name) => query.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;

        return new JoinRequest(Value("server") ?? defaultServer, Value("room") ?? string.Empty, Value("password"))
        {
            Token = Value("token")
        };
    }
}
