using System.Text.Json;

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
}
