/*
 * Checks that the running program serves the auth routes: two calls read seeded data, and one
 * compares the routes declared on AuthController with the endpoints the app actually bound.
 */
using System.Reflection;
using Auth.API.Controllers;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Auth.API.Tests;

[Collection("api")]
public class ProgramTests(ApiFixture api)
{
    [Fact]
    public async Task ServiceTest_answers_from_the_running_program()
    {
        var result = await api.Get("api/Auth/ServiceTest");

        Assert.Equal(200, result.GetProperty("status").GetInt32());
        Assert.Equal("ok", result.GetProperty("body").GetProperty("message").GetString());
    }

    [Fact]
    public async Task GetReasonForDeleteUser_lists_the_six_seeded_reasons()
    {
        var result = await api.Get("api/Auth/GetReasonForDeleteUser");

        var reasons = result.GetProperty("body").EnumerateArray().ToList();
        Assert.Equal(6, reasons.Count);
        Assert.Equal("My account was hacked.", reasons[2].GetProperty("text").GetString());
    }

    [Fact]
    public void Every_route_of_AuthController_is_bound_with_its_verb()
    {
        // Builds one "VERB api/Auth/template" string per HttpMethod attribute, so a method with
        // several verbs adds several entries.
        var declared = typeof(AuthController).GetMethods()
            .SelectMany(m => m.GetCustomAttributes<HttpMethodAttribute>())
            .SelectMany(a => a.HttpMethods.Select(verb => verb + " api/Auth/" + a.Template))
            .ToHashSet();
        // Endpoints without verb metadata contribute nothing. RawText must equal the prefixed
        // template exactly.
        var bound = api.Factory.Services.GetRequiredService<EndpointDataSource>().Endpoints.OfType<RouteEndpoint>()
            .SelectMany(e => (e.Metadata.GetMetadata<HttpMethodMetadata>()?.HttpMethods ?? []).Select(verb => verb + " " + e.RoutePattern.RawText))
            .ToHashSet();

        // Guards against reflection finding no routes, which would make the Except check below
        // pass trivially.
        Assert.True(declared.Count > 100);
        Assert.Empty(declared.Except(bound));
    }
}
