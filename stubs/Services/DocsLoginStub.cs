// Stands in for the documentation login service (setting Auth.swaggerauthService): POST Auth/Login/
// {UserName, Password} answers {Success} against the accounts of seed/accounts.json.
namespace Stubs;

public static class DocsLoginStub
{
    public static void Map(WebApplication app)
    {
        var accounts = J.Seed("accounts.json").AsArray();
        app.MapPost("/docs/Auth/Login", async (HttpRequest req) =>
        {
            var b = await J.Body(req);
            string user = J.Str(b?["UserName"]), password = J.Str(b?["Password"]);
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) return Results.BadRequest();
            return Results.Json(new { Success = accounts.Any(a => J.Str(a["UserName"]) == user && J.Str(a["Password"]) == password) });
        });
    }
}
