// Stands in for the membership points service (setting Auth.memberPointService): GetMyOwnPoint/,
// SetConfigLevelToNewMember and GetUnitTypeById, answering from the members it holds. Members are made by
// SetConfigLevelToNewMember; tests set points with POST /memberpoint/_points {UserId, ApplicationConfigId, TotalPoint,
// ExpiredDate?} (without an ExpiredDate the member's expiry is DateTime's default).
// Levels and unit types come from seed/memberpoint.json.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Stubs;

public static class MemberPointStub
{
    public static void Map(WebApplication app, Kept kept)
    {
        var seed = J.Seed("memberpoint.json");
        var levels = seed["Levels"].AsArray().OrderBy(l => J.Int(l["MinPoint"])).ToList();
        var points = new ConcurrentDictionary<(int App, int User), int>();
        var expiries = new ConcurrentDictionary<(int App, int User), DateTime>();

        object Member(int appId, int userId, int total)
        {
            var level = levels.Last(l => J.Int(l["MinPoint"]) <= total);
            var next = levels.FirstOrDefault(l => J.Int(l["MinPoint"]) > total);
            string unit = J.Str(seed["UnitTypes"][appId.ToString()]) ?? "Points";
            return new
            {
                StatusCode = 200, Message = "Success", UserId = userId, TotalPoint = total,
                LevelId = J.Int(level["LevelId"]), LevelName = J.Str(level["LevelName"]),
                MaxPoint = next == null ? total : J.Int(next["MinPoint"]) - 1,
                NeededPointsforNextLevel = next == null ? 0 : J.Int(next["MinPoint"]) - total,
                Unit = unit, UnitQty = total,
                ExpiredDate = expiries.TryGetValue((appId, userId), out var expiry) ? expiry : default
            };
        }

        app.MapGet("/memberpoint/GetMyOwnPoint", (HttpRequest req, int userId, int applicationConfigId) =>
        {
            if (J.Bearer(req) == null) return Results.Unauthorized();
            return points.TryGetValue((applicationConfigId, userId), out var total)
                ? Results.Json(Member(applicationConfigId, userId, total))
                : Results.Text("null", "application/json");
        });
        app.MapGet("/memberpoint/SetConfigLevelToNewMember", (HttpRequest req, int UserId, int appConfigId) =>
        {
            if (J.Bearer(req) == null) return Results.Unauthorized();
            bool added = points.TryAdd((appConfigId, UserId), 0);
            kept.Add("memberpoint", new { UserId, ApplicationConfigId = appConfigId, Added = added });
            return Results.Json(new
            {
                StatusCode = added ? 200 : 409,
                Message = added ? $"User {UserId} joined at level {J.Str(levels[0]["LevelName"])}" : $"User {UserId} is already a member"
            });
        });
        app.MapGet("/memberpoint/GetUnitTypeById", (int ApplicationConfigId) =>
        {
            var name = J.Str(seed["UnitTypes"][ApplicationConfigId.ToString()]);
            return name == null ? Results.Text("null", "application/json") : Results.Json(new { UnitTypeName = name });
        });
        app.MapPost("/memberpoint/_points", async (HttpRequest req) =>
        {
            var b = await J.Body(req);
            int appId = J.Int(b?["ApplicationConfigId"]), userId = J.Int(b?["UserId"]), total = J.Int(b?["TotalPoint"]);
            points[(appId, userId)] = total;
            if (DateTime.TryParse(J.Str(b?["ExpiredDate"]), out var expiredDate)) expiries[(appId, userId)] = expiredDate;
            return Results.Json(Member(appId, userId, total));
        });
    }
}
