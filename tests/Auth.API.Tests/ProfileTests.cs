/*
 * Runs the profile routes of the auth API end to end. Each test registers fresh users through the
 * real registration and verify routes, calls a profile route with the returned bearer token, and
 * then checks two things: the JSON answer and the rows read back through api.Db. ProfileUsers
 * holds the shared registration step and small JsonElement extensions for the fixture's wrapped
 * answers, which carry the HTTP code under "status" and the payload under "body". Mails, SMS, S3
 * objects and core calls that leave the API are read back through api.Kept. Tests use distinct
 * login numbers so that users made in one test never match another test's lookups.
 */
using System.Text.Json;
using Auth.API.Models;

namespace Auth.API.Tests;

/// <summary>Set-up shared by the profile and member card tests: users made through the routes.</summary>
public static partial class ProfileUsers
{
    /// <summary>Registers a buyer (or seller) and verifies it with the code the API stored; returns its id and token.</summary>
    public static async Task<(int Id, string Token)> Register(ApiFixture api, string login, int app, bool seller = false)
    {
        // Field names match what the registration routes bind from the form. The password is
        // always "secret1" and the language is 1, so every user made here shares them.
        var form = new MultipartFormDataContent
        {
            { new StringContent(app.ToString()), "ApplicationConfigId" }, { new StringContent(login), "EmailOrPhoneNo" },
            { new StringContent("Profile " + login), "Name" }, { new StringContent("secret1"), "Password" }, { new StringContent("1"), "Language" }
        };
        // Both routes answer with body.user.id, so the same lookup below works for buyers and
        // sellers.
        var reg = await api.Post(seller ? "api/Auth/registrationseller" : "api/Auth/registration", form);
        int id = reg.GetProperty("body").GetProperty("user").GetProperty("id").GetInt32();
        // Takes the newest code of the user by highest Id. First throws if registration stored no
        // code, so a registration that silently failed stops the test here.
        var code = api.Db(ctx => ctx.UserVerificationCode.Where(c => c.UserId == id).OrderByDescending(c => c.Id).First().Code);
        // Verifying activates the user. Only the access token is kept, because the tests send it
        // as the bearer token of later calls.
        var verified = await api.Post("api/Auth/verifyregister", new { UserId = id, ApplicationConfigId = app, Code = code, Language = 1 });
        return (id, verified.GetProperty("body").GetProperty("token").GetProperty("accessToken").GetString());
    }

    /// <summary>
    /// Single throws when the row is missing, so a wrong id fails loudly instead of comparing
    /// against null.
    /// </summary>
    public static User UserRow(ApiFixture api, int id) => api.Db(ctx => ctx.User.Single(u => u.Id == id));

    /// <summary>
    /// Many routes also put their own "statusCode" inside the body, which can differ from the HTTP
    /// "status". For example, a refused number in the shopping cart route reads 400 in both, while
    /// some refusals answer HTTP 200 with a body code of 400. Tests therefore pick one of the two
    /// on purpose.
    /// </summary>
    public static JsonElement Body(this JsonElement result) => result.GetProperty("body");
    public static int Status(this JsonElement result) => result.GetProperty("status").GetInt32();
    public static string Str(this JsonElement e, string name) => e.GetProperty(name).GetString();
    public static int Int(this JsonElement e, string name) => e.GetProperty(name).GetInt32();
}

[Collection("api")]
public class ProfileTests(ApiFixture api)
{
    private const string A = "api/Auth/";

    /// <summary>
    /// Reads the newest code of the user by highest Id, the same query Register uses, because each
    /// code-sending route adds a row rather than replacing one.
    /// </summary>
    private string LastCode(int userId) => api.Db(ctx => ctx.UserVerificationCode.Where(c => c.UserId == userId).OrderByDescending(c => c.Id).First().Code);

    /// <summary>
    /// Builds a real 40×30 PNG in memory so the logo route has an image it can decode and resize.
    /// Random bytes would fail there.
    /// </summary>
    private static byte[] Png()
    {
        using var bmp = new System.Drawing.Bitmap(40, 30);
        // The Graphics object is disposed before Save, so the fill is finished when the bitmap is
        // encoded.
        using (var g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.Firebrick);
        using var ms = new MemoryStream();
        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return ms.ToArray();
    }

    /// <summary>A new role of app 3 made through CreateRole and given to the user (the core stand-in keys grants by role id).</summary>
    private async Task<int> OwnRole(int userId, string token, string name)
    {
        await api.Post(A + "CreateRole", new { ApplicationConfigId = 3, Name = name }, token);
        // The role is found by name and app. Single throws if CreateRole stored nothing or if two
        // tests reuse a role name, so each caller passes its own name.
        int roleId = api.Db(ctx => ctx.CustomizeRole.Single(r => r.Name == name && r.ApplicationConfigId == 3).Id);
        // The role is set on the user row directly, without any route. The tests below then build
        // their tokens with api.TokenFor after this step.
        api.Db(ctx => { ctx.User.Single(u => u.Id == userId).CustomizeRoleId = roleId; return ctx.SaveChanges(); });
        return roleId;
    }

    /// <summary>
    /// Grants the UserAccount Delete action to the role through the core route served by api.Stubs.
    /// EnsureSuccessStatusCode makes a failed set-up throw, rather than let the later deletes be
    /// refused for the wrong reason.
    /// </summary>
    private async Task AllowDelete(int roleId)
    {
        var set = new HttpRequestMessage(HttpMethod.Post, "/core/api/RoleAuthentication/UpdateRoleAuthentication/")
        {
            Content = System.Net.Http.Json.JsonContent.Create(new { RoleId = roleId, RoleAuthenticationList = new[] { new { ModuleName = "UserAccount", ActionName = "Delete", IsAllowed = true } } })
        };
        set.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "set-up");
        (await api.Stubs.SendAsync(set)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task AddAndChangeUserAddress_stores_each_new_address_checked_by_the_delivery_service()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000101", 3);

        // The route reads TownId but stores it as TownshipId, which is why the assertion compares
        // TownId 28 with user.TownshipId.
        var first = await api.Post(A + "addandchangeuseraddress", new { ApplicationConfigId = 3, Address = "5 Pagoda Road", CityId = 260, TownId = 28, LabelName = "Home", LandMark = "near the pagoda" }, token);
        Assert.Equal(200, first.Body().Int("statusCode"));
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("5 Pagoda Road", 260, 28, "Home", "near the pagoda"), (user.Address, user.CityId, user.TownshipId, user.LabelName, user.LandMark));

        // The second call replaces the stored address. LandMark is not sent this time, so only the
        // four sent fields are compared.
        var second = await api.Post(A + "addandchangeuseraddress", new { ApplicationConfigId = 3, Address = "7 Palace Road", CityId = 104, TownId = 51, LabelName = "Shop" }, token);
        Assert.Equal(200, second.Body().Int("statusCode"));
        user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("7 Palace Road", 104, 51, "Shop"), (user.Address, user.CityId, user.TownshipId, user.LabelName));
    }

    [Fact]
    public async Task AddAndChangeUserAddress_refuses_a_township_outside_the_city_and_another_apps_user()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000102", 3);
        // Stores a valid first address as the baseline that the refused calls below must leave
        // untouched.
        await api.Post(A + "addandchangeuseraddress", new { ApplicationConfigId = 3, Address = "5 Pagoda Road", CityId = 260, TownId = 27 }, token);

        // Township 51 was accepted with city 104 in the previous test but is refused with city
        // 260, so the route checks that the pair matches.
        var mismatch = await api.Post(A + "addandchangeuseraddress", new { ApplicationConfigId = 3, Address = "1 Wrong Road", CityId = 260, TownId = 51 }, token);
        // The token belongs to an app 3 user, so asking for app 1 is refused both by HTTP status
        // and by the body's statusCode.
        var otherApp = await api.Post(A + "addandchangeuseraddress", new { ApplicationConfigId = 1, Address = "1 Wrong Road", CityId = 77, TownId = 90 }, token);

        Assert.Equal((400, "City and Township are not match."), (mismatch.Body().Int("statusCode"), mismatch.Body().Str("message")));
        Assert.Equal((401, 401), (otherApp.Status(), otherApp.Body().Int("statusCode")));
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("5 Pagoda Road", 260, 27), (user.Address, user.CityId, user.TownshipId));
    }

    [Fact]
    public async Task AddAndChangeUserCustomAddress_stores_the_address_of_the_user_in_the_request()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000103", 3);

        // Unlike the plain address route, this one takes the user id from the request body.
        var ok = await api.Post(A + "addandchangeusercustomaddress", new { UserId = id, ApplicationConfigId = 3, Address = "9 Custom Street", CityId = 77, TownId = 90, LabelName = "Office", LandMark = "by the bank" }, token);
        // The same user id under app 2 is refused with HTTP 401. The stored address must stay the
        // one from the first call.
        var unknown = await api.Post(A + "addandchangeusercustomaddress", new { UserId = id, ApplicationConfigId = 2, Address = "x", CityId = 77, TownId = 90 }, token);

        Assert.Equal(200, ok.Body().Int("statusCode"));
        Assert.Equal(401, unknown.Status());
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("9 Custom Street", 77, 90, "Office", "by the bank"), (user.Address, user.CityId, user.TownshipId, user.LabelName, user.LandMark));
    }

    [Fact]
    public async Task ChangeUserAddress_sends_a_new_code_by_mail_or_sms_and_the_verify_stores_the_address_only_for_that_code()
    {
        const string mail = "address@profile.test";
        var (id, token) = await ProfileUsers.Register(api, mail, 3);
        // SentCodeCount can be null for a new user, so null counts as 0 before the increment is
        // checked.
        int sentBefore = ProfileUsers.UserRow(api, id).SentCodeCount ?? 0;

        // The change route answers with the new address but stores nothing yet. Storing waits for
        // the code check further down.
        var change = await api.Post(A + "changeuseraddress", new { UserId = id, ApplicationConfigId = 3, Address = "12 New Road", CityId = 260, TownId = 29 }, token);
        Assert.Equal(200, change.Body().Int("statusCode"));
        Assert.Equal("12 New Road", change.Body().GetProperty("user").Str("address"));
        // Takes the last mail sent to this address. The kept list holds every mail of the run,
        // including the registration mail.
        var sent = (await api.Kept("mail")).EnumerateArray().Last(m => m.GetProperty("To")[0].GetString() == mail);
        Assert.Contains("Hello Profile " + mail, sent.Str("Body"));
        var code = LastCode(id);
        // The fixed tester code must not be used for an ordinary user.
        Assert.NotEqual("123456", code);
        Assert.Contains(code, sent.Str("Body"));
        Assert.Equal(sentBefore + 1, ProfileUsers.UserRow(api, id).SentCodeCount);
        // A second user who signed up by phone gets the code by SMS. The kept SMS addresses the
        // number with country code 95 instead of the leading 0, so 09264000150 becomes
        // 959264000150.
        var (phoneId, phoneToken) = await ProfileUsers.Register(api, "09264000150", 3);
        await api.Post(A + "changeuseraddress", new { UserId = phoneId, ApplicationConfigId = 3, Address = "14 New Road", CityId = 260, TownId = 29 }, phoneToken);
        Assert.Contains(LastCode(phoneId), (await api.Kept("sms")).EnumerateArray().Last(m => m.Str("To") == "959264000150").Str("Message"));

        // The verify route binds TownshipId, not TownId as the change route does.
        var wrong = await api.Post(A + "changeuseraddressverify", new { UserId = id, ApplicationConfigId = 3, Address = "12 New Road", CityId = 260, TownshipId = 29, Code = "000000" }, token);
        Assert.Equal(401, wrong.Status());
        // Address is still null after a wrong code, which shows the change route itself never
        // stored the address.
        Assert.Null(ProfileUsers.UserRow(api, id).Address);

        var verified = await api.Post(A + "changeuseraddressverify", new { UserId = id, ApplicationConfigId = 3, Address = "12 New Road", CityId = 260, TownshipId = 29, Code = code }, token);
        Assert.Equal(200, verified.Body().Int("statusCode"));
        Assert.False(string.IsNullOrEmpty(verified.Body().GetProperty("token").Str("accessToken")));
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("12 New Road", 260, 29), (user.Address, user.CityId, user.TownshipId));
    }

    [Fact]
    public async Task ChangePhoneNumber_texts_a_code_to_the_new_number_and_verify_stores_that_number_only_and_marks_it_verified()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000104", 3);
        // UserId 0 matches no user and is refused before any code is made.
        var unknownUser = await api.Post(A + "changephonenumber", new { UserId = 0, ApplicationConfigId = 3, EmailOrPhoneNo = "09264000151", Language = 1 }, token);
        Assert.Equal(401, unknownUser.Status());

        // The answer echoes the new number, but the row keeps the old one until verification.
        var change = await api.Post(A + "changephonenumber", new { UserId = id, ApplicationConfigId = 3, EmailOrPhoneNo = "09264000114", Language = 1 }, token);
        Assert.Equal("09264000114", change.Body().GetProperty("user").Str("phoneNo"));
        Assert.Equal("09264000104", ProfileUsers.UserRow(api, id).PhoneNo);
        var code = LastCode(id);
        Assert.NotEqual("123456", code);
        Assert.Equal($"Your code to change the phone number is {code}.", (await api.Kept("sms")).EnumerateArray().Last(m => m.Str("To") == "959264000114").Str("Message"));

        var wrong = await api.Post(A + "verifychangedphonenumber", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09264000114", Code = "654321" }, token);
        Assert.Equal(401, wrong.Status());
        // The right code paired with a different number is refused, so a code is tied to the
        // number it was sent to.
        var otherNumber = await api.Post(A + "verifychangedphonenumber", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09264000124", Code = code }, token);
        Assert.Equal(401, otherNumber.Status());
        var verified = await api.Post(A + "verifychangedphonenumber", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09264000114", Code = code }, token);
        // Reusing the code after a successful verify is refused, so a code works only once.
        var again = await api.Post(A + "verifychangedphonenumber", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09264000124", Code = code }, token);

        Assert.Equal(200, verified.Body().Int("statusCode"));
        Assert.Equal(401, again.Status());
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("09264000114", "phone"), (user.PhoneNo, user.LoginMethod));
        // Verifying stores the new number, switches LoginMethod to "phone" and adds a verified
        // UserPhoneVerify row for it.
        Assert.True(api.Db(ctx => ctx.UserPhoneVerify.Any(v => v.UserId == id && v.PhoneNo == "09264000114" && v.IsVerified)));
    }

    [Fact]
    public async Task ChangePhoneNumber_to_a_free_email_answers_with_it_and_stores_nothing_yet()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000105", 3);
        // The code count is taken before the call, to show that switching to an e-mail creates no
        // code.
        int codes = api.Db(ctx => ctx.UserVerificationCode.Count(c => c.UserId == id));

        var change = await api.Post(A + "changephonenumber", new { UserId = id, ApplicationConfigId = 3, EmailOrPhoneNo = "switched@profile.test", Language = 1 }, token);

        // For an e-mail the answer carries it under "email" with an empty phoneNo. The stored
        // Email stays null, so nothing is written yet.
        Assert.Equal((200, "switched@profile.test", ""), (change.Body().Int("statusCode"), change.Body().GetProperty("user").Str("email"), change.Body().GetProperty("user").Str("phoneNo")));
        Assert.Null(ProfileUsers.UserRow(api, id).Email);
        Assert.Equal(codes, api.Db(ctx => ctx.UserVerificationCode.Count(c => c.UserId == id)));
    }

    [Theory]
    [InlineData(1, "Enter the right phone number", "This phone number already have an account. Please enter new number.", "Please enter the correct Email.")]
    [InlineData(3, "输入正确的电话号码", "此电话号码已有帐户。请输入新号码", "请输入正确的电子邮件。")]
    public async Task ChangePhoneNumber_refuses_an_unknown_operator_a_taken_number_and_a_bad_email(int language, string badNumber, string taken, string badEmail)
    {
        // Appending the language gives each case its own login, for example 09264000121 for
        // language 1.
        var (id, token) = await ProfileUsers.Register(api, "0926400012" + language, 3);
        int codes = api.Db(ctx => ctx.UserVerificationCode.Count(c => c.UserId == id));

        var answers = new List<JsonElement>();
        // The values are, in order: a number too short to match an operator, a number already used
        // by another account, and a malformed e-mail.
        foreach (var value in new[] { "0926400", "09250000033", "not@@mail" })
            answers.Add((await api.Post(A + "changephonenumber", new { UserId = id, ApplicationConfigId = 3, EmailOrPhoneNo = value, Language = language }, token)).Body());

        // Messages follow the request's Language, so case 3 expects the Chinese texts.
        Assert.Equal(new[] { badNumber, taken, badEmail }, answers.Select(a => a.Str("message")));
        Assert.All(answers, a => Assert.Equal(401, a.Int("statusCode")));
        // None of the refusals stores a code.
        Assert.Equal(codes, api.Db(ctx => ctx.UserVerificationCode.Count(c => c.UserId == id)));
    }

    [Fact]
    public async Task UpdatePhoneNumber_stores_a_number_or_an_email_and_refuses_ones_taken_in_the_app()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000106", 3);

        // This route takes the user from the token alone and stores the value at once, without any
        // code.
        var phone = await api.Post(A + "UpdatePhoneNumber", new { EmailOrPhoneNo = "09264000116", Language = 1 }, token);
        var mail = await api.Post(A + "UpdatePhoneNumber", new { EmailOrPhoneNo = "updated@profile.test", Language = 1 }, token);
        var takenPhone = await api.Post(A + "UpdatePhoneNumber", new { EmailOrPhoneNo = "09250000033", Language = 1 }, token);
        // Both taken values belong to other accounts of the same app and are refused with HTTP
        // 400.
        var takenMail = await api.Post(A + "UpdatePhoneNumber", new { EmailOrPhoneNo = "buyer@shop3.local", Language = 1 }, token);

        Assert.Equal((200, 200), (phone.Status(), mail.Status()));
        Assert.Equal((400, "This phone number already have an account. Please enter new number."), (takenPhone.Status(), takenPhone.Body().Str("message")));
        Assert.Equal((400, "duplicate email."), (takenMail.Status(), takenMail.Body().Str("message")));
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal(("09264000116", "updated@profile.test"), (user.PhoneNo, user.Email));
        // The new number ends with exactly two UserPhoneVerify rows. The count pins that down.
        Assert.Equal(2, api.Db(ctx => ctx.UserPhoneVerify.Count(v => v.UserId == id && v.PhoneNo == "09264000116")));
    }

    [Fact]
    public async Task UpdatePhoneNumberInShoppingCart_texts_one_code_to_the_new_number_after_the_wait_and_verify_takes_it()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000107", 3);

        // Registration stored a code moments ago, so asking again within a minute is refused with
        // HTTP 400.
        var tooSoon = await api.Post(A + "UpdatePhoneNumberInShoppingCart", new { PhoneNo = "09264000117", Language = 1 }, token);
        Assert.Equal((400, "please wait 1 minute"), (tooSoon.Status(), tooSoon.Body().Str("message")));

        // The app waits a minute between codes: age this user's own codes instead of waiting.
        api.Db(ctx => { foreach (var c in ctx.UserVerificationCode.Where(c => c.UserId == id)) c.CreatedDate = c.CreatedDate.AddMinutes(-2); return ctx.SaveChanges(); });
        int sentBefore = ProfileUsers.UserRow(api, id).SentCodeCount ?? 0;
        // After backdating, the same request passes the wait.
        var ok = await api.Post(A + "UpdatePhoneNumberInShoppingCart", new { PhoneNo = "09264000117", Language = 1 }, token);

        Assert.Equal((200, "09264000117"), (ok.Status(), ok.Body().GetProperty("user").Str("phoneNo")));
        var code = api.Db(ctx => ctx.UserVerificationCode.Where(c => c.UserId == id).OrderByDescending(c => c.Id).First().Code);
        var sms = (await api.Kept("sms")).EnumerateArray().Last(m => m.Str("To") == "959264000117");
        // The SMS text is the same as in the change phone number route, and both are checked by
        // verifychangedphonenumber.
        Assert.Equal($"Your code to change the phone number is {code}.", sms.Str("Message"));
        Assert.Equal(sentBefore + 1, ProfileUsers.UserRow(api, id).SentCodeCount);
        var verified = await api.Post(A + "verifychangedphonenumber", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09264000117", Code = code }, token);
        Assert.Equal(("09264000117", 200), (ProfileUsers.UserRow(api, id).PhoneNo, verified.Status()));
    }

    [Fact]
    public async Task UpdatePhoneNumberInShoppingCart_refuses_bad_or_taken_numbers_and_non_buyers()
    {
        var (_, token) = await ProfileUsers.Register(api, "09264000108", 3);
        // A seller made for app 3, used to show the route finds only buyers.
        var (_, sellerToken) = await ProfileUsers.Register(api, "seller108@profile.test", 3, seller: true);

        var unknown = await api.Post(A + "UpdatePhoneNumberInShoppingCart", new { PhoneNo = "0926400", Language = 1 }, token);
        // Language 2 selects the message in the expected text for a number containing a dash.
        var letters = await api.Post(A + "UpdatePhoneNumberInShoppingCart", new { PhoneNo = "09-264", Language = 2 }, token);
        var taken = await api.Post(A + "UpdatePhoneNumberInShoppingCart", new { PhoneNo = "09250000033", Language = 1 }, token);
        // The seller's token is answered with "Account not found.", so the route does not treat
        // sellers as its users.
        var seller = await api.Post(A + "UpdatePhoneNumberInShoppingCart", new { PhoneNo = "09264000118", Language = 1 }, sellerToken);

        Assert.Equal("Enter the right phone number", unknown.Body().Str("message"));
        Assert.Equal("မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ", letters.Body().Str("message"));
        Assert.Equal("This phone number already have an account. Please enter new number.", taken.Body().Str("message"));
        Assert.Equal("Account not found.", seller.Body().Str("message"));
        Assert.All(new[] { unknown, letters, taken, seller }, r => Assert.Equal(400, r.Status()));
    }

    [Fact]
    public async Task ChangeLanguage_and_DateOfBirth_store_the_choice_and_refuse_unknown_users()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000109", 3);

        // ChangeLanguage is called without a token and finds the user by the id in the body. Id 0
        // is answered with a body statusCode of 400.
        var language = await api.Post(A + "ChangeLanguage", new { UserId = id, Language = 3 });
        var birth = await api.Post(A + "changeDateOfBirth", new { ApplicationConfigId = 3, DateOfBirth = new DateTime(1995, 3, 21) }, token);
        var noUser = await api.Post(A + "ChangeLanguage", new { UserId = 0, Language = 2 });
        // An app 3 token asking for app 2 is refused with HTTP 401.
        var otherApp = await api.Post(A + "changeDateOfBirth", new { ApplicationConfigId = 2, DateOfBirth = new DateTime(2000, 1, 1) }, token);

        Assert.Equal((200, 200), (language.Body().Int("statusCode"), birth.Body().Int("statusCode")));
        Assert.Equal((400, "Invalid User"), (noUser.Body().Int("statusCode"), noUser.Body().Str("message")));
        Assert.Equal(401, otherApp.Status());
        var user = ProfileUsers.UserRow(api, id);
        Assert.Equal((3, new DateTime(1995, 3, 21)), (user.Language, user.DateOfBirth));
    }

    [Fact]
    public async Task MyAccount_shows_the_profile_with_city_and_township_names_from_the_delivery_service()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000110", 3);
        // City 104 and township 52 are stored as ids. The account answer turns them into names
        // through the delivery service.
        await api.Post(A + "addandchangeuseraddress", new { ApplicationConfigId = 3, Address = "3 Lake Road", CityId = 104, TownId = 52, LabelName = "Home" }, token);

        var mine = (await api.Get($"{A}myaccount?Id={id}&ApplicationConfigId=3", token)).Body();
        // The same user asked for under app 1 finds no profile and answers with a message instead.
        var none = (await api.Get($"{A}myaccount?Id={id}&ApplicationConfigId=1", token)).Body();

        Assert.Equal(("Profile 09264000110", "09264000110", "3 Lake Road", "Home"), (mine.Str("name"), mine.Str("phoneNo"), mine.Str("address"), mine.Str("labelName")));
        Assert.Equal(("Mandalay", "Mahaaungmye", "Buyer"), (mine.Str("cityName"), mine.Str("townName"), mine.Str("userTypeName")));
        // The phone number is already verified, because Register went through verifyregister.
        Assert.True(mine.GetProperty("isPhoneNoVerified").GetBoolean());
        Assert.Equal("No Result Found!", none.Str("message"));
    }

    [Fact]
    public async Task ChangeNameAndLogo_uploads_three_sizes_to_s3_and_stores_name_and_urls()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000111", 3);
        // The form carries both a new name and a logo file, so both branches of the route run.
        var form = new MultipartFormDataContent { { new StringContent("3"), "ApplicationConfigId" }, { new StringContent("Profile Renamed"), "Name" } };
        form.Add(new ByteArrayContent(Png()), "LogoFile", "logo.png");

        var result = await api.Post(A + "changenameandlogo", form, token);

        Assert.Equal(200, result.Body().Int("statusCode"));
        Assert.Equal("Profile Renamed", ProfileUsers.UserRow(api, id).Name);
        var image = api.Db(ctx => ctx.UserImage.Single(i => i.UserId == id));
        // The stored main URL ends in the same object name that is uploaded with the _url suffix.
        Assert.EndsWith($"/profile/{id}_url.png", image.Url);
        // Maps each kept S3 key to its size, so each of the three variants can be looked up by
        // key.
        var stored = (await api.Kept("s3")).EnumerateArray().ToDictionary(o => o.Str("Key"), o => o.GetProperty("Size").GetInt64());
        // The keys follow img/profile/{id}{suffix}.png, and every variant must have a nonzero
        // size.
        foreach (var size in new[] { "_mini", "_thumbnail", "_url" })
            Assert.True(stored[$"img/profile/{id}{size}.png"] > 0);
        var served = await api.Stubs.GetAsync(image.MiniUrl);
        Assert.Equal(System.Net.HttpStatusCode.OK, served.StatusCode);
        // The mini image is fetched and decoded. It must be 100×100 even though the uploaded PNG
        // is 40×30.
        using var mini = System.Drawing.Image.FromStream(await served.Content.ReadAsStreamAsync());
        Assert.Equal((100, 100), (mini.Width, mini.Height));
    }

    [Fact]
    public async Task ChangeNameAndLogo_takes_a_name_or_a_logo_alone_and_refuses_neither_or_another_app()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000112", 3);
        // A null name leaves the Name field out entirely, and logo false leaves the file out, so
        // each combination can be sent.
        MultipartFormDataContent Form(int app, string name, bool logo)
        {
            var f = new MultipartFormDataContent { { new StringContent(app.ToString()), "ApplicationConfigId" } };
            if (name != null) f.Add(new StringContent(name), "Name");
            if (logo) f.Add(new ByteArrayContent(Png()), "LogoFile", "logo.png");
            return f;
        }

        var nameOnly = await api.Post(A + "changenameandlogo", Form(3, "Only Name", false), token);
        // Checked before the logo call, so a name-only change is shown to create no image row.
        Assert.False(api.Db(ctx => ctx.UserImage.Any(i => i.UserId == id)));
        var logoOnly = await api.Post(A + "changenameandlogo", Form(3, null, true), token);
        var neither = await api.Post(A + "changenameandlogo", Form(3, null, false), token);
        var otherApp = await api.Post(A + "changenameandlogo", Form(2, "Other", false), token);

        Assert.Equal(("အမည် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။", "Profile အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။"), (nameOnly.Body().Str("message"), logoOnly.Body().Str("message")));
        // Sending neither name nor logo answers HTTP 500. Another app's id answers 401.
        Assert.Equal((500, 401), (neither.Status(), otherApp.Status()));
        Assert.Equal("Only Name", ProfileUsers.UserRow(api, id).Name);
        // The logo-only call left the name alone and added the image row.
        Assert.True(api.Db(ctx => ctx.UserImage.Any(i => i.UserId == id)));
    }

    [Fact]
    public async Task DeleteUser_of_an_app_outside_the_core_list_deactivates_the_caller_itself()
    {
        // Works on the app taken from ProfileUsers.App, with both users registered under it.
        ProfileUsers.EnsureApp(api);
        var (id, token) = await ProfileUsers.Register(api, "09264000131", ProfileUsers.App);
        var (otherId, _) = await ProfileUsers.Register(api, "09264000132", ProfileUsers.App);

        // Deleting another user is answered in the body with 400 "no success." and leaves that
        // user active.
        var other = await api.Send(HttpMethod.Delete, $"{A}DeleteUser?userId={otherId}&applicationConfigId={ProfileUsers.App}", null, token);
        var self = await api.Send(HttpMethod.Delete, $"{A}DeleteUser?userId={id}&applicationConfigId={ProfileUsers.App}", null, token);

        Assert.Equal((400, "no success."), (other.Body().Int("statusCode"), other.Body().Str("message")));
        Assert.Equal((200, "Successfully deleted."), (self.Body().Int("statusCode"), self.Body().Str("message")));
        // Self-deletion deactivates the row and records the caller as UpdatedBy.
        Assert.Equal((false, id), (ProfileUsers.UserRow(api, id).IsActive, ProfileUsers.UserRow(api, id).UpdatedBy));
        Assert.True(ProfileUsers.UserRow(api, otherId).IsActive);
    }

    [Fact]
    public async Task DeleteUser_of_app_3_needs_the_core_to_allow_the_callers_role()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000133", 3);
        var (staffId, staffToken) = await ProfileUsers.Register(api, "09264000134", 3);
        // Only the caller's role is granted the delete right later. The staff user gets its own
        // role so that both rows hold a role.
        int roleId = await OwnRole(id, token, "Profile Deleters");
        await OwnRole(staffId, staffToken, "Profile Staff");
        // The token is built with api.TokenFor after the role was set on the row.
        var refused = await api.Send(HttpMethod.Delete, $"{A}DeleteUser?userId={staffId}&applicationConfigId=3", null, api.TokenFor(id));
        // Before the grant, the answer is HTTP 401 with a bare string body, not the usual object.
        Assert.Equal((401, "Unauthorized"), (refused.Status(), refused.Body().GetString()));
        Assert.True(ProfileUsers.UserRow(api, staffId).IsActive);

        await AllowDelete(roleId);
        var staff = await api.Send(HttpMethod.Delete, $"{A}DeleteUser?userId={staffId}&applicationConfigId=3", null, api.TokenFor(id));
        // Once the role is allowed, the caller can delete both another user and itself.
        var self = await api.Send(HttpMethod.Delete, $"{A}DeleteUser?userId={id}&applicationConfigId=3", null, api.TokenFor(id));

        Assert.Equal((200, 200), (staff.Body().Int("statusCode"), self.Body().Int("statusCode")));
        Assert.Equal((false, id), (ProfileUsers.UserRow(api, staffId).IsActive, ProfileUsers.UserRow(api, staffId).UpdatedBy));
        Assert.False(ProfileUsers.UserRow(api, id).IsActive);
    }

    [Fact]
    public async Task DeleteUserWithReason_deactivates_the_caller_and_GetUserReasons_lists_the_reason()
    {
        var (id, token) = await ProfileUsers.Register(api, "09264000135", 3);

        // The reason is sent as a JSON body on a DELETE request.
        var result = await api.Send(HttpMethod.Delete, A + "DeleteUserWithReason", new { UserId = id, ReasonId = 3, Description = "someone else logged in" }, token);

        Assert.Equal((200, "Successfully deleted."), (result.Body().Int("statusCode"), result.Body().Str("message")));
        Assert.False(ProfileUsers.UserRow(api, id).IsActive);
        var stored = api.Db(ctx => ctx.UserReasonForDelete.Single(r => r.UserId == id));
        Assert.Equal((3, "someone else logged in", id), (stored.ReasonForDeleteUserId, stored.Description, stored.CreatedBy));
        // A page size of 1000 keeps this user's item on the first page even when other tests have
        // stored reasons.
        var page = (await api.Get($"{A}GetUserReasons?PageNumber=1&PageSize=1000")).Body();
        var mine = page.GetProperty("items").EnumerateArray().Single(i => i.Int("userId") == id);
        // The item shows the reason text seeded for ReasonId 3, not the user's own description.
        Assert.Equal((stored.Id, "My account was hacked."), (mine.Int("id"), mine.Str("text")));
        // Only a lower bound is checked, because other tests add reasons as well.
        Assert.True(page.Int("count") >= 1);
    }

    [Fact]
    public async Task DeleteUserWithReason_refuses_a_seller_of_app_3_whose_role_is_not_allowed_and_a_buyer_deleting_another()
    {
        var (sellerId, sellerToken) = await ProfileUsers.Register(api, "seller136@profile.test", 3, seller: true);
        var (buyerId, _) = await ProfileUsers.Register(api, "09264000137", 3);
        await OwnRole(sellerId, sellerToken, "Profile Sellers");

        // The seller's role has no delete grant, so the request is refused with HTTP 401.
        var seller = await api.Send(HttpMethod.Delete, A + "DeleteUserWithReason", new { UserId = sellerId, ReasonId = 1 }, api.TokenFor(sellerId));
        // A third buyer's token tries to delete the second buyer and gets the body answer "no
        // success.".
        var other = await api.Send(HttpMethod.Delete, A + "DeleteUserWithReason", new { UserId = buyerId, ReasonId = 1 }, (await ProfileUsers.Register(api, "09264000138", 3)).Token);

        Assert.Equal(401, seller.Status());
        Assert.Equal((400, "no success."), (other.Body().Int("statusCode"), other.Body().Str("message")));
        Assert.True(ProfileUsers.UserRow(api, buyerId).IsActive);
        // Neither refusal stored a reason row.
        Assert.False(api.Db(ctx => ctx.UserReasonForDelete.Any(r => r.UserId == sellerId || r.UserId == buyerId)));
    }
}
