// Stands in for each application's core backend (ApplicationConfig.ApiUrl, and the settings
// Auth.coreApi and Auth.coreApiV2 that OtherApplicationServices reads), all under /core/:
//   api/RoleAuthentication/IsAuthorizedUser, GetAuthSettingListByRoleId, UpdateRoleAuthentication
//     - a permission table by role; the caller's role is read (unverified) from its bearer JWT: the
//       primarysid claim (customize role id), else the role claim (user type);
//   api/Miscellaneous/AddOnlineActivitylog, GetLastActiveByUserId, OrderUserByLastActive - last-active per user;
//   api/Miscellaneous/CreatePushNotificationToSellers - kept (GET /_kept/core);
//   api/CentralCore/GetPaymentMethodsForFooter - from seed/core.json.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs;

public static class CoreStub
{
    public static void Map(WebApplication app, Kept kept)
    {
        var grants = new ConcurrentDictionary<string, List<JsonNode>>();
        var lastActive = new ConcurrentDictionary<int, DateTime>();
        var payments = J.Seed("core.json")["PaymentMethods"].AsObject();
        const string rbac = "/core/api/RoleAuthentication/", misc = "/core/api/Miscellaneous/";

        app.MapGet(rbac + "IsAuthorizedUser", (HttpRequest req, string moduleName, string actionName) =>
        {
            var role = Role(req);
            if (role == null) return Results.Unauthorized();
            var list = grants.GetValueOrDefault(role) ?? new List<JsonNode>();
            lock (list)
                return Results.Json(list.Any(g => Same(g["ModuleName"], moduleName) && Same(g["ActionName"], actionName)
                                                  && J.Str(g["IsAllowed"]) != "false"));
        });
        app.MapGet(rbac + "GetAuthSettingListByRoleId", (HttpRequest req) =>
        {
            var role = Role(req);
            if (role == null) return Results.Unauthorized();
            var list = grants.GetValueOrDefault(role) ?? new List<JsonNode>();
            lock (list) return Results.Json(list.ToList());
        });
        app.MapPost(rbac + "UpdateRoleAuthentication", async (HttpRequest req) =>
        {
            if (J.Bearer(req) == null) return Results.Unauthorized();
            var body = await J.Body(req) as JsonObject;
            var roleId = J.Str(body?["RoleId"]);
            if (string.IsNullOrEmpty(roleId)) return Results.Json(new { StatusCode = 400, Message = "RoleId is required" }, statusCode: 400);
            // The settings are the body's list (whatever its name); a body with none clears the role.
            var settings = body.Select(p => p.Value).OfType<JsonArray>().FirstOrDefault()?.Select(s => s?.DeepClone()).Where(s => s != null).ToList()
                           ?? new List<JsonNode>();
            foreach (var s in settings) if (s is JsonObject o) o["RoleId"] = JsonValue.Create(J.Int(body["RoleId"]));
            grants[roleId] = settings;
            return Results.Json(new { StatusCode = 200, Message = $"Role {roleId} has {settings.Count} settings" });
        });

        app.MapPost(misc + "AddOnlineActivitylog", async (HttpRequest req) =>
        {
            if (J.Bearer(req) == null) return Results.Unauthorized();
            var b = await J.Body(req);
            int userId = J.Int(b?["UserId"]);
            if (userId == 0) return Results.Json(new { StatusCode = 400, Message = "UserId is required" }, statusCode: 400);
            lastActive[userId] = DateTime.TryParse(J.Str(b["LastActiveDate"]), out var d) ? d : DateTime.Now;
            kept.Add("core", new { Kind = "AddOnlineActivitylog", UserId = userId, LastActiveDate = lastActive[userId] });
            return Results.Json(new { StatusCode = 200, Message = $"User {userId} active at {lastActive[userId]:s}" });
        });
        app.MapGet(misc + "GetLastActiveByUserId", (HttpRequest req, int userId) =>
        {
            if (J.Bearer(req) == null) return Results.Unauthorized();
            // A bare date text (the callers parse it with Convert.ToDateTime); empty when never active.
            return Results.Text(lastActive.TryGetValue(userId, out var d) ? d.ToString("s") : "", "text/plain");
        });
        app.MapPost(misc + "OrderUserByLastActive", async (HttpRequest req) =>
        {
            if (J.Bearer(req) == null) return Results.Unauthorized();
            var b = await J.Body(req);
            int size = J.Int(b?["PageSize"]), page = J.Int(b?["PageNumber"]);
            var ids = (b?["Users"] as JsonArray ?? new JsonArray()).Select(u => J.Int(u?["UserId"])).Distinct()
                .OrderByDescending(id => lastActive.TryGetValue(id, out var d) ? d : DateTime.MinValue).ToList();
            if (size > 0 && page > 0) ids = ids.Skip((page - 1) * size).Take(size).ToList();
            // Users never active come without LastActiveDate.
            return Results.Json(ids.Select(id => lastActive.TryGetValue(id, out var d)
                ? (object)new { UserId = id, LastActiveDate = d } : new { UserId = id }));
        });
        app.MapPost(misc + "CreatePushNotificationToSellers", async (HttpRequest req) =>
        {
            var b = await J.Body(req);
            var sellers = b?["SellerIdList"] as JsonArray;
            if (sellers == null) return Results.Json(new { StatusCode = 400, Message = "SellerIdList is required" }, statusCode: 400);
            kept.Add("core", new { Kind = "CreatePushNotificationToSellers", Request = b });
            return Results.Json(new { StatusCode = 200, Message = $"Notification queued for {sellers.Count} sellers" });
        });

        app.MapGet("/core/api/CentralCore/GetPaymentMethodsForFooter", (int ApplicationConfigId) =>
        {
            var urls = (payments[ApplicationConfigId.ToString()] as JsonArray)?.Select(J.Str).ToList() ?? new List<string>();
            return Results.Json(new { paymentImgUrl = urls, paymentCount = urls.Count });
        });
    }

    private static bool Same(JsonNode n, string s) => string.Equals(J.Str(n), s, StringComparison.OrdinalIgnoreCase);

    /// <summary>The caller's role from its bearer JWT payload, read without checking the signature.</summary>
    private static string Role(HttpRequest req)
    {
        var parts = J.Bearer(req)?.Split('.');
        if (parts == null || parts.Length < 2) return null;
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            var payload = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '='))));
            string Claim(string name) => J.Str(payload[name] ?? payload["http://schemas.microsoft.com/ws/2008/06/identity/claims/" + name]);
            var role = Claim("primarysid");
            return string.IsNullOrEmpty(role) ? Claim("role") : role;
        }
        catch { return null; }
    }
}
