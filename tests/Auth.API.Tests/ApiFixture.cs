/*
 * Shared xUnit fixture for the "api" collection: it starts the stub host in a fresh temporary
 * folder, deletes leftover auth.db files so the API creates a new database, then runs the API on a
 * real Kestrel port through WebApplicationFactory. Tests reach the API through Client, the stubs
 * through Stubs, and the database and token service through scopes made from the factory's
 * services. Send turns every reply into one {status, body} JSON element.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Auth.API.Context;
using Auth.API.Interfaces.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Stubs;

namespace Auth.API.Tests;

/// <summary>
/// Starts the stand-ins of stubs/Services and the API on a fresh database, once for all tests.
/// </summary>
public class ApiFixture : IAsyncLifetime
{
    private WebApplication stubs;
    public WebApplicationFactory<Program> Factory { get; private set; }
    public HttpClient Client { get; private set; }
    /// <summary>
    /// Stubs is fixed to StubHost.Url and talks to the stub host directly, for the core, stored
    /// files and the kept records.
    /// </summary>
    public HttpClient Stubs { get; } = new() { BaseAddress = new Uri(StubHost.Url) };

    public async Task InitializeAsync()
    {
        // The stub host starts before the API.
        stubs = await StubHost.StartAsync(Path.Combine(Path.GetTempPath(), "auth-api-tests-" + Guid.NewGuid().ToString("N")));
        // Files are deleted before the factory is built, so the API starts without an old
        // database; the pattern also catches sibling files whose names begin with auth.db.
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "auth.db*"))
            File.Delete(file);
        Factory = new WebApplicationFactory<Program>();
        // Port 0 lets the system choose a free port.
        Factory.UseKestrel(0);
        Factory.StartServer();
        Client = Factory.CreateClient();
    }

    /// <summary>
    /// Teardown runs in reverse order of startup: client, API, then stub host.
    /// </summary>
    public async Task DisposeAsync()
    {
        Client.Dispose();
        await Factory.DisposeAsync();
        await stubs.StopAsync();
    }

    /// <summary>An access token for a stored user, made by the API's own token service.</summary>
    public string TokenFor(int userId)
    {
        // A new scope for each call gives a fresh context that sees rows committed by earlier API
        // calls.
        using var scope = Factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<AuthContext>();
        var user = context.User.Single(x => x.Id == userId);
        // The token is made by the API's own service with the same secret constant and the user's
        // application id.
        return scope.ServiceProvider.GetRequiredService<IAuthServices>().GenerateToken(user, Const.AuthConst.TOKEN_SECRET, user.ApplicationConfigId).AccessToken;
    }

    public T Db<T>(Func<AuthContext, T> query)
    {
        using var scope = Factory.Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<AuthContext>());
    }

    public async Task<JsonElement> Send(HttpMethod method, string url, object body = null, string token = null)
    {
        var request = new HttpRequestMessage(method, url);
        // HttpContent such as a multipart form is sent unchanged; any other body is serialized as
        // JSON.
        if (body != null) request.Content = body as HttpContent ?? JsonContent.Create(body);
        if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var response = await Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // Body text starting with {, [ or " is parsed as JSON; anything else, including an empty
        // reply, is wrapped as a JSON string, so an empty body becomes "".
        var json = JsonSerializer.Serialize(new { status = (int)response.StatusCode, body = text.Length > 0 && (text[0] == '{' || text[0] == '[' || text[0] == '"') ? JsonDocument.Parse(text).RootElement : JsonDocument.Parse(JsonSerializer.Serialize(text)).RootElement });
        return JsonDocument.Parse(json).RootElement;
    }

    public Task<JsonElement> Get(string url, string token = null) => Send(HttpMethod.Get, url, null, token);
    public Task<JsonElement> Post(string url, object body, string token = null) => Send(HttpMethod.Post, url, body, token);

    /// <summary>What a stand-in part kept (sms, mail, push, logger, core, memberpoint, s3).</summary>
    public async Task<JsonElement> Kept(string part) => JsonDocument.Parse(await Stubs.GetStringAsync("/_kept/" + part)).RootElement;
}

/// <summary>
/// The collection name ties every test class marked "api" to a single shared fixture, and those
/// tests run one after another.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
