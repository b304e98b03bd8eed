// Stands in for the central logging service (setting Auth.Logger.loggerservice): POST Error/ and Info/
// with a bearer token and an InfoRequest body; each entry is kept (GET /_kept/logger).
using System.Text.Json.Nodes;

namespace Stubs;

public static class LoggerStub
{
    public static void Map(WebApplication app, Kept kept)
    {
        foreach (var level in new[] { "Error", "Info" })
        {
            app.MapPost("/logger/" + level, async (HttpRequest req) =>
            {
                var token = J.Bearer(req);
                if (token == null) return Results.Json(new { StatusCode = 401, Message = "No bearer token" }, statusCode: 401);
                var entry = await J.Body(req);
                if (entry is not JsonObject) return Results.Json(new { StatusCode = 400, Message = "Body is not a JSON object" }, statusCode: 400);
                var n = kept.Add("logger", new { Level = level, Token = token, Entry = entry });
                return Results.Json(new { StatusCode = 200, Message = $"{level} entry {n} logged: {J.Str(entry["Message"])}" });
            });
        }
    }
}
