// Stand-ins for every outside server Auth.API calls, in one program:
//   HTTP on http://127.0.0.1:5100 (S3, logger, member point, delivery, each app's core backend,
//   documentation login, SMSPoh, VMG, FCM) and SMTP with STARTTLS on 127.0.0.1:2525.
// Start: `dotnet run --project stubs/Services` from the repo root, or StubHost.StartAsync(folder) in-process.
// Data folder: the StartAsync argument, else env STUBS_DATA_DIR, else ./stubs/data under the current
//   directory. S3 objects are files under <data>/s3/<bucket>/<key>; everything else is kept in memory.
// Env STUBS_SMTP_TRACE=1 prints each SMTP command received.
// Tests read what each part kept with GET /_kept/{part} (parts: sms, mail, push, logger, core,
//   memberpoint, s3) and clear it with DELETE /_kept/{part}.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs;

public static class StubProgram
{
    public static async Task Main()
    {
        var app = await StubHost.StartAsync();
        Console.WriteLine("Stubs listening on http://127.0.0.1:5100 and smtp://127.0.0.1:2525");
        await app.WaitForShutdownAsync();
    }
}

public static class StubHost
{
    public const string Url = "http://127.0.0.1:5100";
    public const int SmtpPort = 2525;

    /// <summary>Builds and starts the HTTP and SMTP stand-ins; stop them with app.StopAsync().</summary>
    public static async Task<WebApplication> StartAsync(string dataFolder = null)
    {
        dataFolder = Path.GetFullPath(dataFolder ?? Environment.GetEnvironmentVariable("STUBS_DATA_DIR")
                                      ?? Path.Combine("stubs", "data"));
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(Url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var kept = new Kept();

        app.MapGet("/_kept/{part}", (string part) => Results.Json(part == "s3" ? S3Stub.List(dataFolder) : kept.Get(part)));
        app.MapDelete("/_kept/{part}", (string part) => { kept.Clear(part); return Results.NoContent(); });
        S3Stub.Map(app, Path.Combine(dataFolder, "s3"));
        LoggerStub.Map(app, kept);
        MemberPointStub.Map(app, kept);
        DeliveryStub.Map(app);
        CoreStub.Map(app, kept);
        DocsLoginStub.Map(app);
        SmsStub.Map(app, kept);
        FcmStub.Map(app, kept);

        await app.StartAsync();
        var smtp = SmtpStub.Start(SmtpPort, kept);
        app.Lifetime.ApplicationStopping.Register(smtp.Stop);
        return app;
    }
}

/// <summary>What each part was sent, by part name, in arrival order.</summary>
public class Kept
{
    private readonly ConcurrentDictionary<string, List<object>> parts = new();

    public int Add(string part, object item)
    {
        var list = parts.GetOrAdd(part, _ => new List<object>());
        lock (list) { list.Add(item); return list.Count; }
    }

    public List<object> Get(string part)
    {
        var list = parts.GetOrAdd(part, _ => new List<object>());
        lock (list) return list.ToList();
    }

    public void Clear(string part)
    {
        if (parts.TryGetValue(part, out var list)) lock (list) list.Clear();
    }
}

/// <summary>Small helpers shared by the parts.</summary>
public static class J
{
    public static async Task<JsonNode> Body(HttpRequest req)
    {
        var text = await new StreamReader(req.Body, Encoding.UTF8).ReadToEndAsync();
        try { return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
        catch { return null; }
    }

    public static string Str(JsonNode n) =>
        n is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : n?.ToJsonString();

    public static int Int(JsonNode n) => int.TryParse(Str(n), out var i) ? i : 0;

    public static string Bearer(HttpRequest req)
    {
        string h = req.Headers.Authorization;
        return h != null && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && h.Length > 7 ? h[7..].Trim() : null;
    }

    public static JsonNode Seed(string name)
    {
        using var s = typeof(J).Assembly.GetManifestResourceStream("seed/" + name);
        return JsonNode.Parse(s, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
    }

    public static string Resource(string name)
    {
        using var s = typeof(J).Assembly.GetManifestResourceStream(name);
        return new StreamReader(s).ReadToEnd();
    }
}
