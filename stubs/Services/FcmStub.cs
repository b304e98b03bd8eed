// Stands in for Firebase Cloud Messaging's legacy HTTP send: POST /fcm/send with "Authorization: key=<server key>"
// and a JSON body with "to" or "registration_ids"; the push is kept (GET /_kept/push) and the answer counts
// the recipients it was sent.
using System.Text.Json.Nodes;

namespace Stubs;

public static class FcmStub
{
    public static void Map(WebApplication app, Kept kept)
    {
        app.MapPost("/fcm/send", async (HttpRequest req) =>
        {
            string auth = req.Headers.Authorization;
            if (auth == null || !auth.StartsWith("key=") || auth.Length == 4) return Results.Text("Unauthorized", statusCode: 401);
            var b = await J.Body(req);
            if (b is not JsonObject) return Results.Text("JSON body expected", statusCode: 400);
            var to = (b["registration_ids"] as JsonArray)?.Select(J.Str).ToList()
                     ?? (J.Str(b["to"]) is string one && one != "" ? new List<string> { one } : new List<string>());
            if (to.Count == 0) return Results.Text("to or registration_ids is required", statusCode: 400);
            int n = kept.Add("push", new { Key = auth[4..], Sender = (string)req.Headers["Sender"], To = to, Message = b });
            return Results.Json(new
            {
                multicast_id = n, success = to.Count, failure = 0, canonical_ids = 0,
                results = to.Select((_, i) => new { message_id = $"0:{n}:{i}" })
            });
        });
    }
}
