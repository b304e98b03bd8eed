/*
 * These tests cover the digital member card, the survey questions and answers, and the user's
 * special days, all through the API's HTTP routes. The `[Collection("api")]` attribute makes every
 * test share one `ApiFixture`, so the database and the records of outside calls carry over between
 * tests. That is why each test registers its own phone number, and why `EnsureApp` seeds app 264
 * only once. Each test first sets up rows or tokens, then calls the routes, and then checks the
 * replies against the database rows, the stored S3 objects or the served image.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Auth.API.Helpers;
using Auth.API.Models;

namespace Auth.API.Tests;

public static partial class ProfileUsers
{
    /// <summary>App 264, only for these tests (no route creates applications or survey questions): two active questions, one inactive.</summary>
    public const int App = 264;

    /// <summary>
    /// Seeds the test application, its three questions and three answers, but only when the app row
    /// is not there yet, so any test can call it first. It returns 0 when nothing was added,
    /// otherwise the count from `SaveChanges`.
    /// </summary>
    public static void EnsureApp(ApiFixture api) => api.Db(ctx =>
    {
        // Tests in the shared fixture may call this many times, and re-adding the fixed Ids would
        // fail on duplicate keys.
        if (ctx.ApplicationConfig.Any(a => a.Id == App)) return 0;
        ctx.ApplicationConfig.Add(new ApplicationConfig { Id = App, Name = "Profile Test Shop", PhoneNumber = "09264000000", DailySMSLimitCount = 100, ApiUrl = "http://127.0.0.1:5100/core/" });
        // Question 2643 is seeded inactive so that `GetQuestions` can be shown to leave it out.
        ctx.UserSurveyQuestion.AddRange(new UserSurveyQuestion { Id = 2641, ApplicationConfigId = App, IsActive = true, QuestionDetail = "Which colours do you like?" },
            new UserSurveyQuestion { Id = 2642, ApplicationConfigId = App, IsActive = true, QuestionDetail = "Anything else?" },
            new UserSurveyQuestion { Id = 2643, ApplicationConfigId = App, IsActive = false, QuestionDetail = "Old question" });
        // All three answers hang under question 2641 even though their Ids run 2641–2643, so an
        // answer Id of 2643 means "Green" under the first question, not the inactive question.
        foreach (var (id, text) in new[] { (2641, "Red"), (2642, "Blue"), (2643, "Green") })
            ctx.UserSurveyAnswer.Add(new UserSurveyAnswer { Id = id, AnswerId = id, QuestionId = 2641, AnswerDetail = text });
        return ctx.SaveChanges();
    });
}

/// <summary>
/// The routes used below are relative to this prefix.
/// </summary>
[Collection("api")]
public class MemberCardSurveyTests(ApiFixture api)
{
    private const string A = "api/Auth/";
    private static readonly int App = ProfileUsers.App;

    /// <summary>
    /// Draws a 64×40 bitmap filled with one colour and returns it as base64 PNG. The card tests use
    /// this fixed size to check that the stored background is not resized.
    /// </summary>
    private static string PngBase64(System.Drawing.Color color)
    {
        using var bmp = new System.Drawing.Bitmap(64, 40);
        using (var g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(color);
        using var ms = new MemoryStream();
        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return Convert.ToBase64String(ms.ToArray());
    }

    /// <summary>
    /// Base64url without padding, as JWT segments use: drop the trailing `=`, turn `+` into `-` and
    /// `/` into `_`.
    /// </summary>
    private static string B64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// Builds a compact JWT signed with HMAC-SHA256 over "header.payload" using the given secret.
    /// This lets a test make a well-formed token signed with a secret other than the one the server
    /// uses.
    /// </summary>
    private static string Hs256(string payloadJson, string secret)
    {
        var head = B64Url(Encoding.UTF8.GetBytes("{\"typ\":\"JWT\",\"alg\":\"HS256\"}")) + "." + B64Url(Encoding.UTF8.GetBytes(payloadJson));
        return head + "." + B64Url(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(head)));
    }

    /// <summary>
    /// Makes sure the app exists before registering, because `Register` ties the new user to app
    /// 264.
    /// </summary>
    private async Task<(int Id, string Token)> Member(string phone)
    {
        ProfileUsers.EnsureApp(api);
        return await ProfileUsers.Register(api, phone, App);
    }

    /// <summary>
    /// Issues a token for the seeded admin user, which the card upload route needs.
    /// </summary>
    private string AdminToken() => api.TokenFor(api.Db(ctx => ctx.User.Single(u => u.Email == "admin@shop1.local").Id));

    /// <summary>
    /// Reads the background URL straight from the app row, so the tests can compare it with what
    /// the routes return.
    /// </summary>
    private string BgUrl() => api.Db(ctx => ctx.ApplicationConfig.Single(a => a.Id == App).BgUrlForDigitalMemberCard);

    [Fact]
    public async Task CreateAndUpdateDigitalMemberCard_puts_each_background_in_s3_and_GetBGImage_gives_the_latest()
    {
        // The upload uses the JPEG extension with PNG content first, then PNG. The URL assertions
        // below work from the second upload.
        ProfileUsers.EnsureApp(api);
        string token = AdminToken();

        var first = await api.Post(A + "CreateAndUpdateDigitalMemberCard", new { AppConfigId = App, bgImageContent = PngBase64(System.Drawing.Color.Navy), bgImageExtension = "jpg" }, token);
        var firstUrl = BgUrl();
        var second = await api.Post(A + "CreateAndUpdateDigitalMemberCard", new { AppConfigId = App, bgImageContent = PngBase64(System.Drawing.Color.Gold), bgImageExtension = "png" }, token);
        var secondUrl = BgUrl();
        // Same upload with no token. The assertions require it to be refused and to leave the
        // stored URL alone.
        var anonymous = await api.Post(A + "CreateAndUpdateDigitalMemberCard", new { AppConfigId = App, bgImageContent = PngBase64(System.Drawing.Color.Red), bgImageExtension = "png" });
        // Read without a token, so the GET route must serve the background to anonymous callers.
        var shown = (await api.Get($"{A}GetBGImageForMemberCard?AppConfigId={App}")).Body();

        Assert.Equal((200, 200), (first.Body().Int("statusCode"), second.Body().Int("statusCode")));
        // A 401 alone is not enough here; the URL must still equal the one from the second upload.
        Assert.Equal((401, secondUrl), (anonymous.Status(), BgUrl()));
        // Each upload writes under a new key instead of overwriting, so the URL changes between
        // uploads.
        Assert.NotEqual(firstUrl, BgUrl());
        Assert.Equal(BgUrl(), shown.Str("bgImageUrl"));
        // The stored name is a 36-character GUID-shaped string with the extension of the latest
        // upload.
        Assert.Matches(@"/img/DigitalMemberCard/[0-9a-f-]{36}\.png$", shown.Str("bgImageUrl"));
        // Cuts the URL down to the object key, starting at "img/DigitalMemberCard/", because the
        // recorded S3 objects are listed by key.
        var key = shown.Str("bgImageUrl")[shown.Str("bgImageUrl").IndexOf("img/DigitalMemberCard/")..];
        Assert.Contains((await api.Kept("s3")).EnumerateArray(), o => o.Str("Key") == key && o.GetProperty("Size").GetInt64() > 0);
        // Downloads the served image; its 64×40 size shows the background is stored at the size it
        // was sent.
        using var image = System.Drawing.Image.FromStream(await api.Stubs.GetStreamAsync(shown.Str("bgImageUrl")));
        Assert.Equal((64, 40), (image.Width, image.Height));
    }

    [Fact]
    public async Task CreateAndUpdateDigitalMemberCard_refuses_content_that_is_no_image_and_an_unknown_app()
    {
        ProfileUsers.EnsureApp(api);
        // Captures the current URL so the test can show that failed uploads do not change it.
        var before = BgUrl();

        var notImage = await api.Post(A + "CreateAndUpdateDigitalMemberCard", new { AppConfigId = App, bgImageContent = Convert.ToBase64String(Encoding.UTF8.GetBytes("not an image")), bgImageExtension = "png" }, AdminToken());
        var unknownApp = await api.Post(A + "CreateAndUpdateDigitalMemberCard", new { AppConfigId = 999999, bgImageContent = PngBase64(System.Drawing.Color.Red), bgImageExtension = "png" }, AdminToken());
        var noCard = await api.Get($"{A}GetBGImageForMemberCard?AppConfigId=999999");

        // Content that does not decode as an image and an app Id with no row both end in 500.
        Assert.Equal((500, 500), (notImage.Status(), unknownApp.Status()));
        Assert.Equal(before, BgUrl());
        // An app with no card background gives 204 No Content rather than an error body.
        Assert.Equal(204, noCard.Status());
    }

    [Fact]
    public async Task GetUserInfoForDigitalMemberCard_shows_member_dates_background_and_a_QR_that_EncodeStringToUserId_reads()
    {
        // The member is registered under app 264, which this test's card and points belong to.
        var (id, token) = await Member("09264000201");
        await api.Post(A + "CreateAndUpdateDigitalMemberCard", new { AppConfigId = App, bgImageContent = PngBase64(System.Drawing.Color.Teal), bgImageExtension = "png" }, AdminToken());
        (await api.Stubs.PostAsync("/memberpoint/_points", System.Net.Http.Json.JsonContent.Create(new { UserId = id, ApplicationConfigId = App, TotalPoint = 1500, ExpiredDate = "2031-06-30T00:00:00" }))).EnsureSuccessStatusCode();

        // The card route takes no app or user parameter; it works out both from the member's
        // token.
        var card = (await api.Get(A + "GetUserInfoForDigitalMemberCard", token)).Body();

        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal((id, "Profile 09264000201"), (card.Int("userId"), card.Str("userName")));
        // The start date is the user row's `CreatedDate`, and the end date is the points expiry
        // posted to the member-point server just above.
        Assert.Equal((user.CreatedDate, new DateTime(2031, 6, 30)), (card.GetProperty("member_StartDate").GetDateTime(), card.GetProperty("memberPoint_EndDate").GetDateTime()));
        Assert.Equal(BgUrl(), card.Str("backgroundUrl"));
        // The QR content is an HS256 token carrying the user Id, not the bare Id. The comparison
        // relies on `GenerateQRCode` giving the same output for the same input.
        var carried = MemberCardToken.EncodeHS256(new Dictionary<string, object> { ["UserId"] = id });
        Assert.Equal(QRCodeHelper.GenerateQRCode(carried), card.Str("qrCode"));
        Assert.NotEqual(QRCodeHelper.GenerateQRCode(id.ToString()), card.Str("qrCode"));

        // Passing the token back through `EncodeStringToUserId` closes the loop: the route
        // verifies it and returns the Id.
        var read = await api.Post(A + "EncodeStringToUserId", new { EncodeString = carried });
        Assert.Equal((200, id), (read.Status(), read.Body().Int("userId")));
    }

    [Fact]
    public async Task EncodeStringToUserId_refuses_a_tampered_a_foreign_and_a_plain_string()
    {
        // Splits a correctly signed token into its header, payload and signature segments.
        var good = MemberCardToken.EncodeHS256(new Dictionary<string, object> { ["UserId"] = 26401 }).Split('.');
        // Swaps in a payload with another Id but keeps the original signature, so the signature no
        // longer matches.
        var tampered = good[0] + "." + B64Url(Encoding.UTF8.GetBytes("{\"UserId\":26402}")) + "." + good[2];
        // A token for the same Id but signed with a secret the server does not use.
        var foreign = Hs256("{\"UserId\":26401}", "some-other-secret");

        foreach (var s in new[] { tampered, foreign })
        {
            var result = await api.Post(A + "EncodeStringToUserId", new { EncodeString = s });
            // Both signature failures give 400 with the same message.
            Assert.Equal(400, result.Status());
            Assert.Equal("No Result Found!", result.Body().Str("message"));
        }
        // A string that is not a three-part token fails differently, with 500.
        var plain = await api.Post(A + "EncodeStringToUserId", new { EncodeString = "26401" });
        Assert.Equal(500, plain.Status());
    }

    [Fact]
    public async Task GetQuestions_lists_the_apps_active_questions_with_their_options()
    {
        ProfileUsers.EnsureApp(api);

        // The question list for an app Id with no questions is also read, to show it comes back as
        // an empty array rather than an error.
        var questions = (await api.Get($"{A}GetQuestions?ApplicationConfigId={App}")).Body().GetProperty("questions").EnumerateArray().ToList();
        var none = (await api.Get($"{A}GetQuestions?ApplicationConfigId=999999")).Body().GetProperty("questions");

        // Only the two active questions come back, in seeding order.
        Assert.Equal(new[] { "Which colours do you like?", "Anything else?" }, questions.Select(q => q.Str("questionDetail")));
        // The answer order is not fixed, so the details are sorted before comparing.
        Assert.Equal(new[] { "Blue", "Green", "Red" }, questions[0].GetProperty("answers").EnumerateArray().Select(a => a.Str("answerDetail")).Order());
        Assert.Equal(0, questions[1].GetProperty("answers").GetArrayLength());
        Assert.Equal(0, none.GetArrayLength());
    }

    [Fact]
    public async Task AddToRecord_stores_each_chosen_option_and_written_answer_with_birth_date_and_viber()
    {
        var (id, token) = await Member("09264000202");

        // The first record picks two options of question 2641. The second has no options and a
        // written answer instead.
        var result = await api.Post(A + "AddToRecord", new
        {
            DateOfBirth = new DateTime(1990, 7, 25), HasViberWithPhoneNo = true,
            Records = new object[] { new { QuestionID = 2641, AnswerID = new[] { 2641, 2643 } }, new { QuestionID = 2642, AnswerID = Array.Empty<int>(), AnswerDetail = "More sizes" } }
        }, token);
        // An empty `Records` list is refused with a 400 in the body.
        var empty = await api.Post(A + "AddToRecord", new { DateOfBirth = new DateTime(1990, 7, 25), HasViberWithPhoneNo = true, Records = Array.Empty<object>() }, token);

        Assert.Equal((200, "Answered Questions Successfully"), (result.Body().Int("statusCode"), result.Body().Str("message")));
        Assert.Equal((400, "Fill the answers"), (empty.Body().Int("statusCode"), empty.Body().Str("message")));
        // Ordered by Id so the rows come out in the order the route inserted them.
        var records = api.Db(ctx => ctx.UserSurveyRecord.Where(r => r.UserId == id).OrderBy(r => r.Id).Select(r => new { r.QuestionId, r.AnswerId, r.AnswerDetail, r.ApplicationConfigId }).ToList());
        // Each chosen option becomes its own row. A written answer with no option is stored with
        // `AnswerId` 0 and the text.
        Assert.Equal(new[] { (2641, 2641, (string)null), (2641, 2643, null), (2642, 0, "More sizes") }, records.Select(r => (r.QuestionId, r.AnswerId, r.AnswerDetail)));
        // The request carries no app Id, so the stored app comes from the caller.
        Assert.All(records, r => Assert.Equal(App, r.ApplicationConfigId));
        var user = ProfileUsers.UserRow(api, id);
        // Birth date and the Viber flag from the same request are written onto the user row, not
        // the survey rows.
        Assert.Equal((new DateTime(1990, 7, 25), true), (user.DateOfBirth, user.HasViberWithPhoneNO));
    }

    [Fact]
    public async Task GetRecord_gives_a_seller_the_users_answers_and_special_days_and_refuses_others()
    {
        var (id, token) = await Member("09264000203");
        // Registered as a seller of the same app, who is the one allowed to read another user's
        // record.
        var (_, sellerToken) = await ProfileUsers.Register(api, "seller203@profile.test", App, seller: true);
        await api.Post(A + "AddToRecord", new { DateOfBirth = new DateTime(1988, 1, 30), HasViberWithPhoneNo = false, Records = new object[] { new { QuestionID = 2641, AnswerID = new[] { 2642 } }, new { QuestionID = 2642, AnswerID = Array.Empty<int>(), AnswerDetail = "Faster delivery" } } }, token);
        await api.Post(A + "AddSpecialDays", new { UserID = id, Items = new[] { new { SpecialDay = new DateTime(2005, 9, 9), Description = "Shop day" } } }, token);

        var read = (await api.Get($"{A}GetRecord?userID={id}", sellerToken)).Body();
        var byBuyer = await api.Get($"{A}GetRecord?userID={id}", token);
        // A user Id of 0 leads to 500, not an empty record.
        var unknown = await api.Get($"{A}GetRecord?userID=0", sellerToken);

        // Maps each question Id to the answer texts shown for it.
        var answers = read.GetProperty("surveyRecords").EnumerateArray().ToDictionary(q => q.Int("questionID"), q => q.GetProperty("answers").EnumerateArray().Select(a => a.Str("answerDetail")).ToList());
        // The chosen option 2642 is shown by its seeded text "Blue".
        Assert.Equal(new[] { "Blue" }, answers[2641]);
        // A written answer is shown as its own text.
        Assert.Equal(new[] { "Faster delivery" }, answers[2642]);
        var detail = read.GetProperty("userDetail");
        Assert.Equal((id, new DateTime(1988, 1, 30)), (detail.Int("userID"), detail.GetProperty("birthday").GetDateTime()));
        Assert.Equal("Shop day", detail.GetProperty("specialDays")[0].Str("description"));
        // The buyer reading their own record is refused with 401.
        Assert.Equal((401, 500), (byBuyer.Status(), unknown.Status()));
    }

    [Fact]
    public async Task AddSpecialDays_stores_every_day_under_the_callers_app()
    {
        var (id, token) = await Member("09264000204");

        var added = await api.Post(A + "AddSpecialDays", new { UserID = id, Items = new[] { new { SpecialDay = new DateTime(2001, 2, 14), Description = "Anniversary" }, new { SpecialDay = new DateTime(2010, 11, 3), Description = "Kid birthday" } } }, token);
        // An empty `Items` list is refused with 400 in the body.
        var none = await api.Post(A + "AddSpecialDays", new { UserID = id, Items = Array.Empty<object>() }, token);

        Assert.Equal((200, "Special Days Added"), (added.Body().Int("statusCode"), added.Body().Str("message")));
        Assert.Equal((400, "Fill the requirements"), (none.Body().Int("statusCode"), none.Body().Str("message")));
        var days = api.Db(ctx => ctx.UserSpecialDay.Where(d => d.UserId == id).OrderBy(d => d.Id).ToList());
        Assert.Equal(new[] { (new DateTime(2001, 2, 14), "Anniversary"), (new DateTime(2010, 11, 3), "Kid birthday") }, days.Select(d => (d.SpecialDate, d.Description)));
        // Every row is stored active, under app 264, with the caller as `CreatedBy`.
        Assert.All(days, d => Assert.Equal((App, id, true), (d.ApplicationConfigId, d.CreatedBy, d.IsActive)));
    }

    [Fact]
    public async Task GetSpecialDays_lists_each_yearly_day_and_the_birthday_inside_the_period_in_date_order()
    {
        var (id, token) = await Member("09264000205");
        // Sets a birthday, which `GetSpecialDays` lists next to the added days.
        await api.Post(A + "changeDateOfBirth", new { ApplicationConfigId = App, DateOfBirth = new DateTime(1990, 7, 25) }, token);
        // The leap-day entry checks how a 29 February is shown in a year that has none.
        await api.Post(A + "AddSpecialDays", new { UserID = id, Items = new[] { new { SpecialDay = new DateTime(2001, 2, 14), Description = "Anniversary" }, new { SpecialDay = new DateTime(2010, 11, 3), Description = "Kid birthday" }, new { SpecialDay = new DateTime(2004, 2, 29), Description = "Leap day" } } }, token);

        // The period runs a little over a year, so days are repeated in each year where they fall
        // inside it.
        var list = (await api.Get($"{A}GetSpecialDays?UserID={id}&FromDate=2030-02-01&ToDate=2031-02-20", token)).Body().GetProperty("specialDates").EnumerateArray()
            .Select(d => (d.GetProperty("specialDay").GetDateTime(), d.Str("description"))).ToList();

        // The anniversary appears in both years. The leap day moves to the last day of February,
        // because 2030 is not a leap year. The birthday is listed under the description
        // "UserHappyWithDay". Everything is sorted by date.
        Assert.Equal(new[]
        {
            (new DateTime(2030, 2, 14), "Anniversary"), (new DateTime(2030, 2, 28), "Leap day"), (new DateTime(2030, 7, 25), "UserHappyWithDay"),
            (new DateTime(2030, 11, 3), "Kid birthday"), (new DateTime(2031, 2, 14), "Anniversary")
        }, list);
        // With user Id 0 and no period, the route answers 200 with an empty list.
        var unknown = await api.Get($"{A}GetSpecialDays?UserID=0", token);
        Assert.Equal((200, 0), (unknown.Status(), unknown.Body().GetProperty("specialDates").GetArrayLength()));
    }

    [Fact]
    public async Task UpdateSpecialDay_changes_date_and_description_and_DeleteSpecialDay_takes_it_off_the_list()
    {
        var (id, token) = await Member("09264000206");
        await api.Post(A + "AddSpecialDays", new { UserID = id, Items = new[] { new { SpecialDay = new DateTime(2001, 2, 14), Description = "Anniversary" }, new { SpecialDay = new DateTime(2010, 11, 3), Description = "Kid birthday" } } }, token);
        // The Ids, in insertion order, pick out the anniversary and the second day.
        var ids = api.Db(ctx => ctx.UserSpecialDay.Where(d => d.UserId == id).OrderBy(d => d.Id).Select(d => d.Id).ToList());

        var updated = await api.Post(A + "UpdateSpecialDay", new { SpecialDayID = ids[0], SpecialDate = new DateTime(2001, 3, 15), Description = "Wedding" }, token);
        // Delete takes the Id from the query string and sends no body.
        var deleted = await api.Send(HttpMethod.Delete, $"{A}DeleteSpecialDay?specialDayID={ids[1]}", null, token);

        Assert.Equal((200, 200), (updated.Body().Int("statusCode"), deleted.Body().Int("statusCode")));
        var rows = api.Db(ctx => ctx.UserSpecialDay.Where(d => d.UserId == id).OrderBy(d => d.Id).ToList());
        // The update rewrites both date and description, and records the caller as `UpdatedBy`.
        Assert.Equal((new DateTime(2001, 3, 15), "Wedding", true, (int?)id), (rows[0].SpecialDate, rows[0].Description, rows[0].IsActive, rows[0].UpdatedBy));
        // Deleting only clears `IsActive`; the row stays in the table.
        Assert.False(rows[1].IsActive);
        var list = (await api.Get($"{A}GetSpecialDays?UserID={id}&FromDate=2030-01-01&ToDate=2030-12-31", token)).Body().GetProperty("specialDates");
        // Only the edited day is listed for 2030, on its new date; the inactive day is left out.
        Assert.Equal(new[] { "2030-03-15:Wedding" }, list.EnumerateArray().Select(d => $"{d.GetProperty("specialDay").GetDateTime():yyyy-MM-dd}:{d.Str("description")}"));
    }

    [Fact]
    public async Task UpdateSpecialDay_and_DeleteSpecialDay_answer_not_found_for_unknown_or_deleted_days()
    {
        var (id, token) = await Member("09264000207");
        await api.Post(A + "AddSpecialDays", new { UserID = id, Items = new[] { new { SpecialDay = new DateTime(2001, 2, 14), Description = "Anniversary" } } }, token);
        int dayId = api.Db(ctx => ctx.UserSpecialDay.Single(d => d.UserId == id).Id);
        // Deletes the only day first, so the calls below hit a day that is already inactive.
        await api.Send(HttpMethod.Delete, $"{A}DeleteSpecialDay?specialDayID={dayId}", null, token);

        // Updating the deleted day, updating Id 0, and deleting the deleted day again.
        var results = new[]
        {
            await api.Post(A + "UpdateSpecialDay", new { SpecialDayID = dayId, SpecialDate = new DateTime(2001, 3, 15), Description = "Again" }, token),
            await api.Post(A + "UpdateSpecialDay", new { SpecialDayID = 0, SpecialDate = new DateTime(2001, 3, 15), Description = "None" }, token),
            await api.Send(HttpMethod.Delete, $"{A}DeleteSpecialDay?specialDayID={dayId}", null, token),
        };

        // All three get 404 with the same message.
        Assert.All(results, r => Assert.Equal((404, "Special Day Not Found"), (r.Body().Int("statusCode"), r.Body().Str("message"))));
        // The failed update left the deleted row's description unchanged.
        Assert.Equal("Anniversary", api.Db(ctx => ctx.UserSpecialDay.Single(d => d.Id == dayId).Description));
    }
}
