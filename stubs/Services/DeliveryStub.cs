// Stands in for the delivery service (setting Auth.deliveryService), the server behind
// src/Services/DeliveryServices.cs: POST GetCityName, GetTownshipName, IsCityMatchTownship with
// {CityId, TownshipId}, answered with {CityId, CityName, TownshipId, TownshipName, IsMatch} from the
// cities and townships of seed/delivery.json; an unknown id in GetCityName/GetTownshipName is a 404.

namespace Stubs;

public static class DeliveryStub
{
    public static void Map(WebApplication app)
    {
        var seed = J.Seed("delivery.json");
        var cities = seed["Cities"].AsArray().ToDictionary(c => J.Int(c["Id"]), c => J.Str(c["Name"]));
        var townships = seed["Townships"].AsArray().ToDictionary(t => J.Int(t["Id"]), t => t);

        object Answer(int cityId, int townshipId)
        {
            cities.TryGetValue(cityId, out var city);
            townships.TryGetValue(townshipId, out var town);
            return new
            {
                CityId = cityId, CityName = city, TownshipId = townshipId, TownshipName = J.Str(town?["Name"]),
                IsMatch = city != null && town != null && J.Int(town["CityId"]) == cityId
            };
        }

        app.MapPost("/delivery/GetCityName", async (HttpRequest req) =>
        {
            int id = J.Int((await J.Body(req))?["CityId"]);
            return cities.ContainsKey(id) ? Results.Json(Answer(id, 0)) : Results.NotFound();
        });
        app.MapPost("/delivery/GetTownshipName", async (HttpRequest req) =>
        {
            int id = J.Int((await J.Body(req))?["TownshipId"]);
            return townships.TryGetValue(id, out var t) ? Results.Json(Answer(J.Int(t["CityId"]), id)) : Results.NotFound();
        });
        app.MapPost("/delivery/IsCityMatchTownship", async (HttpRequest req) =>
        {
            var b = await J.Body(req);
            return Results.Json(Answer(J.Int(b?["CityId"]), J.Int(b?["TownshipId"])));
        });
    }
}
