// Stand-in for the WelviNo web app's launcher exchange, for runs and tests on this machine.
// Listens on 127.0.0.1 (port 5080 unless given another). POST /api/launcher/exchange with {"token": "..."}
// looks the token up in exchange-tokens.json beside this program and answers the room as the launcher
// expects; no token is 400 and an unknown token 404, each with {"error": "..."}. A GET answers with the
// bytes of the SonoBus installer stand-in (SonoBus.exe beside this program).
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace WelviNo.Launcher.Stubs;

public static class ExchangeServer
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        Start(port);
        Console.WriteLine($"WelviNo exchange stand-in listening on http://127.0.0.1:{port}/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                Answer(context);
            }
        });

        return listener;
    }

    private static void Answer(HttpListenerContext context)
    {
        if (context.Request.HttpMethod == "GET")
        {
            Send(context.Response, 200, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "SonoBus.exe")), "application/octet-stream");
            return;
        }

        if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/api/launcher/exchange")
        {
            SendError(context.Response, 404, "Not found.");
            return;
        }

        var token = ReadToken(context.Request);
        var tokens = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "exchange-tokens.json")))!.AsObject();
        if (string.IsNullOrWhiteSpace(token))
        {
            SendError(context.Response, 400, "The launcher link has no token.");
        }
        else if (!tokens.TryGetPropertyValue(token!, out var room) || room is null)
        {
            SendError(context.Response, 404, "This launcher link is not valid or has expired.");
        }
        else
        {
            var answer = room.DeepClone().AsObject();
            answer["success"] = true;
            Send(context.Response, 200, Encoding.UTF8.GetBytes(answer.ToJsonString()), "application/json");
        }
    }

    private static string? ReadToken(HttpListenerRequest request)
    {
        try
        {
            using var reader = new StreamReader(request.InputStream);
            return JsonNode.Parse(reader.ReadToEnd())?["token"]?.GetValue<string>();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void SendError(HttpListenerResponse response, int status, string error) =>
        Send(response, status, Encoding.UTF8.GetBytes(new JsonObject { ["error"] = error }.ToJsonString()), "application/json");

    private static void Send(HttpListenerResponse response, int status, byte[] body, string contentType)
    {
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }
}
