/*
 * Drives the sign-in endpoints end to end through the shared api fixture: each test posts JSON or
 * multipart forms, reads the wrapped answer through Status and Body, and checks the database
 * through api.Db. Register and CreateSeller first build accounts, a buyer of app 3 or a seller of
 * app 1, and AssertStoredAndRefreshes checks that any token handed out equals the stored UserToken
 * row and can be refreshed into a new stored pair. Tests in the "api" collection share one
 * fixture, so each one uses its own phone numbers, e-mails and ids. Beyond password logins, the
 * tests cover refresh, social and external logins, account and API key checks, a call limit and
 * Basic login on the documentation page.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Auth.API.Interfaces.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Auth.API.Tests;

/// <summary>Sign-in, tokens and the documentation page (issue 5). Test data: phones 09262xxxxxx, *@signin.test, ids "signin-...".</summary>
[Collection("api")]
public class SignInTests(ApiFixture api)
{
    // A 4x4 PNG sent as the profile picture of social logins.
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGP4z8AARwzEcQCukw/x0F8jngAAAABJRU5ErkJggg==";

    /// <summary>
    /// The fixture wraps every answer as an object with a "status" number and a "body" element;
    /// these two read them.
    /// </summary>
    private static int Status(JsonElement r) => r.GetProperty("status").GetInt32();
    private static JsonElement Body(JsonElement r) => r.GetProperty("body");

    /// <summary>A buyer of app 3 registered through registration_V2; returns the answer.</summary>
    private async Task<JsonElement> Register(string emailOrPhone, string name)
    {
        // registration_V2 takes a multipart form, so every field is sent as a string; the password
        // "secret-1" is the one the buyer login tests use later.
        var form = new MultipartFormDataContent
        {
            { new StringContent("3"), "ApplicationConfigId" }, { new StringContent(emailOrPhone), "EmailOrPhoneNo" },
            { new StringContent(name), "Name" }, { new StringContent("secret-1"), "Password" }, { new StringContent("1"), "Language" },
        };
        var result = await api.Post("api/Auth/registration_V2", form);
        // Failing here stops a test at its setup rather than at a later assertion that would be
        // harder to read.
        Assert.Equal(200, Status(result));
        return Body(result);
    }

    /// <summary>An active seller of app 1 (password "secret-2") made by app 1's admin through CreateUserByAdmin.</summary>
    private async Task<int> CreateSeller(string emailOrPhone, string name)
    {
        // The admin is found by e-mail in the seeded data, and TokenFor gives the bearer token
        // that CreateUserByAdmin is called with.
        int admin = api.Db(c => c.User.Single(x => x.Email == "admin@shop1.local").Id);
        var result = await api.Post("api/Auth/CreateUserByAdmin",
            new { ApplicationConfigId = 1, EmailOrPhoneNo = emailOrPhone, Name = name, Password = "secret-2", RoldId = 2 }, api.TokenFor(admin));
        Assert.Equal(200, Status(result));
        // The new seller's id is read from body.user.id of the admin's answer.
        return Body(result).GetProperty("user").GetProperty("id").GetInt32();
    }

    /// <summary>
    /// Single throws on zero or several rows, so every use of this also checks that the user has
    /// exactly one stored token.
    /// </summary>
    private string StoredAccessToken(int userId) => api.Db(c => c.UserToken.Single(x => x.UserId == userId).AccessToken);

    /// <summary>The token handed out is the stored one, and refreshing with it gives a new stored pair.</summary>
    private async Task AssertStoredAndRefreshes(JsonElement token, int userId, int app)
    {
        // The access token handed out must already be the stored one before any refresh happens.
        Assert.Equal(token.GetProperty("accessToken").GetString(), StoredAccessToken(userId));
        var refreshed = await api.Post("api/Auth/refreshtoken", new
        {
            AccessToken = token.GetProperty("accessToken").GetString(),
            RefreshToken = token.GetProperty("refreshToken").GetString(),
            ApplicationConfigId = app,
        });
        Assert.Equal(200, Status(refreshed));
        // Reading the row again after the refresh shows that the new pair replaced the old one in
        // the same single row.
        Assert.Equal(Body(refreshed).GetProperty("accessToken").GetString(), StoredAccessToken(userId));
        Assert.Equal(Body(refreshed).GetProperty("refreshToken").GetString(), api.Db(c => c.UserToken.Single(x => x.UserId == userId).RefreshToken));
    }

    /// <summary>
    /// The defaults match Register (a buyer of app 3, language 1), so buyer tests pass only the
    /// login name and the password.
    /// </summary>
    private Task<JsonElement> Login(string emailOrPhone, string password, string userType = "buyer", int app = 3) =>
        api.Post("api/Auth/login", new { ApplicationConfigId = app, EmailOrPhoneNo = emailOrPhone, Password = password, UserType = userType, Language = 1 });

    [Fact]
    public async Task Buyer_registers_then_logs_in_by_phone_and_by_email_and_refreshes_each_token()
    {
        var byPhone = await Register("09262000001", "Phone Buyer");
        var byEmail = await Register("buyer1@signin.test", "Mail Buyer");
        int phoneId = byPhone.GetProperty("user").GetProperty("id").GetInt32(), emailId = byEmail.GetProperty("user").GetProperty("id").GetInt32();
        // The token from registration itself must be stored and refreshable, before any login
        // replaces it.
        await AssertStoredAndRefreshes(byPhone.GetProperty("userToken"), phoneId, 3);
        await AssertStoredAndRefreshes(byEmail.GetProperty("userToken"), emailId, 3);

        var phoneLogin = await Login("09262000001", "secret-1");
        var emailLogin = await Login("buyer1@signin.test", "secret-1");

        Assert.Equal(200, Status(phoneLogin));
        Assert.Equal(200, Status(emailLogin));
        var phoneUser = Body(phoneLogin).GetProperty("user");
        // A phone account answers its e-mail as an empty string, not null; the tuple compares all
        // four fields in one assertion.
        Assert.Equal((phoneId, "09262000001", "", "Phone Buyer"), (phoneUser.GetProperty("id").GetInt32(), phoneUser.GetProperty("phoneNo").GetString(), phoneUser.GetProperty("email").GetString(), phoneUser.GetProperty("name").GetString()));
        var emailUser = Body(emailLogin).GetProperty("user");
        Assert.Equal((emailId, "", "buyer1@signin.test"), (emailUser.GetProperty("id").GetInt32(), emailUser.GetProperty("phoneNo").GetString(), emailUser.GetProperty("email").GetString()));
        // Each login issues a fresh pair that must again be the stored one, even after the earlier
        // refresh.
        await AssertStoredAndRefreshes(Body(phoneLogin).GetProperty("token"), phoneId, 3);
        await AssertStoredAndRefreshes(Body(emailLogin).GetProperty("token"), emailId, 3);
    }

    [Fact]
    public async Task Buyer_login_refuses_unknown_accounts_wrong_passwords_bad_emails_and_social_accounts()
    {
        var buyer = await Register("09262000002", "Careful Buyer");
        int buyerId = buyer.GetProperty("user").GetProperty("id").GetInt32();
        string stored = StoredAccessToken(buyerId);
        // These social accounts only set up the refusal cases below, so their answers are not
        // checked here; they have no password.
        await api.Post("api/Auth/facebookLogin", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09262000003", FacebookId = "signin-fb-linked", Name = "Fb Linked", UserImage = new { UserImageStr = Png, UserImageStrExtension = "png" } });
        await api.Post("api/Auth/appleLogin", new { ApplicationConfigId = 3, EmailOrPhoneNo = "09262000004", AppleId = "signin-apple-linked", Name = "Apple Linked" });

        // Each case gives the login name, password, user type and a fragment of the expected
        // message. The third case uses a registered buyer's phone with user type "seller" and
        // expects the same not-found message as an unknown phone.
        var cases = new (string Who, string Password, string UserType, string Message)[]
        {
            ("09262000099", "secret-1", "buyer", "No account is associated with the phone number"),
            ("nobody@signin.test", "secret-1", "buyer", "No account is linked to the email"),
            ("09262000002", "secret-1", "seller", "No account is associated with the phone number"),
            ("not-an-email", "secret-1", "buyer", "Please enter the correct Email."),
            ("09262000002", "wrong", "buyer", "The password you entered is incorrect."),
            ("09262000003", "anything", "buyer", "linked with a Facebook account"),
            ("09262000004", "anything", "buyer", "linked with a Apple ID"),
        };
        foreach (var c in cases)
        {
            var result = await Login(c.Who, c.Password, c.UserType);
            // Every refusal answers 401 with a null token.
            Assert.Equal(401, Status(result));
            Assert.Contains(c.Message, Body(result).GetProperty("message").GetString());
            Assert.Equal(JsonValueKind.Null, Body(result).GetProperty("token").ValueKind);
        }
        // Refused logins must leave the buyer's stored token as it was.
        Assert.Equal(stored, StoredAccessToken(buyerId));
        // The controller sends the log entry without waiting for it: look for it a little while.
        bool logged = false;
        // Polls up to 30 times with 100 ms between checks, so about 3 s in all; the delay sits in
        // the loop's step part, so it runs only after a check that found nothing.
        for (int i = 0; i < 30 && !logged; i++, await Task.Delay(100))
            logged = (await api.Kept("logger")).EnumerateArray().Select(x => x.GetProperty("Entry"))
                .Any(e => e.GetProperty("ActionName").GetString() == "Login" && e.GetProperty("RequestJson").GetString().Contains("09262000099"));
        Assert.True(logged);
        // No Login entry kept by the logger may contain the password sent in these requests.
        Assert.DoesNotContain((await api.Kept("logger")).EnumerateArray().Select(x => x.GetProperty("Entry")),
            e => e.GetProperty("ActionName").GetString() == "Login" && e.GetProperty("RequestJson").GetString().Contains("secret-1"));
    }

    /// <summary>
    /// Both routes run the same checks, each with its own phone number so the two runs do not meet
    /// in the database.
    /// </summary>
    [Theory]
    [InlineData("api/Auth/sellerLogin", "09262000010")]
    [InlineData("api/Auth/v2/sellerLogin", "09262000011")]
    public async Task Seller_login_answers_token_app_settings_and_dashboard_and_refuses_mistakes(string route, string phone)
    {
        int sellerId = await CreateSeller(phone, "Seller " + phone);

        // Seller login is sent with no app id and no user type.
        var result = await api.Post(route, new { EmailOrPhoneNo = phone, Password = "secret-2" });

        Assert.Equal(200, Status(result));
        var body = Body(result);
        Assert.Equal((sellerId, phone), (body.GetProperty("user").GetProperty("id").GetInt32(), body.GetProperty("user").GetProperty("phoneNo").GetString()));
        // "applicationCofigId" is the JSON name as the answer spells it; the values are those of
        // the seeded app 1.
        Assert.Equal((1, "Shop One", "#1565C0"), (body.GetProperty("application").GetProperty("applicationCofigId").GetInt32(), body.GetProperty("application").GetProperty("name").GetString(), body.GetProperty("application").GetProperty("primaryColor").GetString()));
        Assert.Equal((1, 2, "default"), (body.GetProperty("applicationSetting").GetProperty("applicationCofigId").GetInt32(), body.GetProperty("applicationSetting").GetProperty("categoryLevel").GetInt32(), body.GetProperty("applicationSetting").GetProperty("colorCatalog").GetString()));
        Assert.Equal("https://dashboard.example/coreshop/", body.GetProperty("sellerDashboardAPI").GetString());
        // The seller belongs to app 1, so the refresh is made for app 1.
        await AssertStoredAndRefreshes(body.GetProperty("token"), sellerId, 1);

        string stored = StoredAccessToken(sellerId);
        var wrongPassword = await api.Post(route, new { EmailOrPhoneNo = phone, Password = "wrong" });
        var unknown = await api.Post(route, new { EmailOrPhoneNo = "09262000098", Password = "secret-2" });
        Assert.Equal((401, 401), (Status(wrongPassword), Status(unknown)));
        // The refusal carries 401 both as the HTTP status and as statusCode in the body.
        Assert.Equal((401, JsonValueKind.Null), (Body(wrongPassword).GetProperty("statusCode").GetInt32(), Body(wrongPassword).GetProperty("token").ValueKind));
        // The messages are in the local language, so only a fragment of each is matched.
        Assert.Contains("စကားဝှက်", Body(wrongPassword).GetProperty("message").GetString());
        Assert.Contains("ဖုန်းနံပါတ်", Body(unknown).GetProperty("message").GetString());
        // Refused seller logins must not replace the seller's stored token.
        Assert.Equal(stored, StoredAccessToken(sellerId));
    }

    [Fact]
    public async Task Refresh_token_refuses_a_wrong_or_used_refresh_token_and_another_app()
    {
        var reg = await Register("09262000020", "Refresh Buyer");
        var token = reg.GetProperty("userToken");
        string access = token.GetProperty("accessToken").GetString(), refresh = token.GetProperty("refreshToken").GetString();

        // The order matters: the three bad calls come before the good one, so the stored pair is
        // still the registration pair when each of them is tried.
        var wrong = await api.Post("api/Auth/refreshtoken", new { AccessToken = access, RefreshToken = "not-the-token", ApplicationConfigId = 3 });
        var malformed = await api.Post("api/Auth/refreshtoken", new { AccessToken = "not-a-token", RefreshToken = refresh, ApplicationConfigId = 3 });
        var otherApp = await api.Post("api/Auth/refreshtoken", new { AccessToken = access, RefreshToken = refresh, ApplicationConfigId = 1 });
        var first = await api.Post("api/Auth/refreshtoken", new { AccessToken = access, RefreshToken = refresh, ApplicationConfigId = 3 });
        // This reuses the pair that the call just before has already replaced.
        var again = await api.Post("api/Auth/refreshtoken", new { AccessToken = access, RefreshToken = refresh, ApplicationConfigId = 3 });

        // Expected statuses in call order: wrong refresh token, unreadable access token, other
        // app, first good refresh, reuse.
        Assert.Equal((401, 500, 401, 200, 401), (Status(wrong), Status(malformed), Status(otherApp), Status(first), Status(again)));
        // The stored refresh token must be the one handed out by the first good refresh.
        Assert.Equal(Body(first).GetProperty("refreshToken").GetString(), api.Db(c => c.UserToken.Single(x => x.User.PhoneNo == "09262000020").RefreshToken));
    }

    [Theory]
    [InlineData("facebookLogin", "FacebookId", "facebook", "09262001001")]
    [InlineData("GoogleLogin", "GoogleId", "google", "09262001002")]
    [InlineData("appleLogin", "AppleId", "apple", "09262001003")]
    public async Task Social_login_creates_a_new_user_by_email_and_by_phone_and_recognises_the_returning_user(string route, string idField, string kind, string phone)
    {
        // Every request sends a picture, but Apple logins are expected to store none.
        bool withPicture = kind != "apple";
        // A dictionary lets each theory row give its own name for the id field.
        object Request(string emailOrPhone, string id, string name) => new Dictionary<string, object>
        {
            ["ApplicationConfigId"] = 3, ["EmailOrPhoneNo"] = emailOrPhone, [idField] = id, ["Name"] = name, ["DateOfBirth"] = "1991-02-03",
            ["UserImage"] = new { UserImageStr = Png, UserImageStrExtension = "png" },
        };
        // Each kind gets its own e-mail and login ids, so the three rows do not meet in the
        // database.
        string mail = kind + "@signin.test", mailId = "signin-" + kind + "-mail", phoneId = "signin-" + kind + "-phone";

        var byMail = await api.Post("api/Auth/" + route, Request(mail, mailId, "New " + kind));
        var byPhone = await api.Post("api/Auth/" + route, Request(phone, phoneId, "Phone " + kind));

        Assert.Equal((200, 200), (Status(byMail), Status(byPhone)));
        foreach (var (result, id, loginId) in new[] { (byMail, mail, mailId), (byPhone, phone, phoneId) })
        {
            Assert.Equal(200, Body(result).GetProperty("statusCode").GetInt32());
            int userId = Body(result).GetProperty("user").GetProperty("id").GetInt32();
            var user = api.Db(c => c.User.Single(x => x.Id == userId));
            // A new social user must record the login method, user type 3, app 3 and be active.
            Assert.Equal((kind, 3, 3, true), (user.LoginMethod, user.UserTypeId, user.ApplicationConfigId, user.IsActive));
            Assert.Equal(loginId, kind == "facebook" ? user.FacebookId : kind == "google" ? user.GoogleId : user.AppleId);
            // A login name containing '@' must land in Email, any other in PhoneNo.
            Assert.Equal(id, id.Contains('@') ? user.Email : user.PhoneNo);
            // The token is only read, not validated; its nameid claim must carry the new user's
            // id.
            var claims = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(Body(result).GetProperty("token").GetProperty("accessToken").GetString());
            Assert.Equal(userId.ToString(), claims.Claims.First(x => x.Type == "nameid").Value);
            await AssertStoredAndRefreshes(Body(result).GetProperty("token"), userId, 3);
            var image = api.Db(c => c.UserImage.SingleOrDefault(x => x.UserId == userId));
            Assert.Equal(withPicture, image != null);
            if (withPicture)
            {
                // The stored picture is fetched from the fixture's stubs; its first two bytes, FF
                // D8, are the JPEG start marker, so the PNG sent is kept as a JPEG.
                var picture = await api.Stubs.GetByteArrayAsync(image.Url);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, picture.Take(2));
            }
        }
        int mailUserId = Body(byMail).GetProperty("user").GetProperty("id").GetInt32();
        int phoneUserId = Body(byPhone).GetProperty("user").GetProperty("id").GetInt32();
        // A phone sign-up leaves one phone verification row for Facebook and Apple but none for
        // Google.
        Assert.Equal(kind == "google" ? 0 : 1, api.Db(c => c.UserPhoneVerify.Count(x => x.UserId == phoneUserId)));

        // Another account of this kind with a registered e-mail (and, but for Apple, phone) makes no second user.
        var sameMail = await api.Post("api/Auth/" + route, Request(mail, mailId + "-2", "Same " + kind));
        // A new social id with an e-mail already registered gets a message that starts with this
        // fixed text.
        Assert.StartsWith("ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။", Body(sameMail).GetProperty("message").GetString());
        // Apple is not tried with the known phone.
        if (kind != "apple")
            await api.Post("api/Auth/" + route, Request(phone, phoneId + "-2", "Same " + kind));
        // Still exactly one user with this e-mail and one with this phone.
        Assert.Equal((1, 1), (api.Db(c => c.User.Count(x => x.Email == mail)), api.Db(c => c.User.Count(x => x.PhoneNo == phone))));

        // The same login id with no name is recognised as the returning user, so no name is
        // needed.
        var returning = await api.Post("api/Auth/" + route, Request(mail, mailId, null));

        Assert.Equal(200, Status(returning));
        Assert.Equal((200, mailUserId, mail), (Body(returning).GetProperty("statusCode").GetInt32(), Body(returning).GetProperty("user").GetProperty("id").GetInt32(), Body(returning).GetProperty("user").GetProperty("email").GetString()));
        // Recognising the returning user creates no second account.
        Assert.Equal(1, api.Db(c => c.User.Count(x => x.Email == mail)));
        await AssertStoredAndRefreshes(Body(returning).GetProperty("token"), mailUserId, 3);
    }

    [Fact]
    public async Task Apple_login_of_an_unknown_apple_id_without_a_name_asks_for_the_name()
    {
        // No Name is sent, and the Apple id has never been seen.
        var result = await api.Post("api/Auth/appleLogin", new { ApplicationConfigId = 3, EmailOrPhoneNo = "noname@signin.test", AppleId = "signin-apple-noname" });

        Assert.Equal(200, Status(result));
        // The HTTP status is 200, and the refusal is carried only in the body's statusCode and
        // message.
        Assert.Equal((400, "Fill Your Name"), (Body(result).GetProperty("statusCode").GetInt32(), Body(result).GetProperty("message").GetString()));
        // Nothing is stored until a name is given.
        Assert.False(api.Db(c => c.User.Any(x => x.AppleId == "signin-apple-noname")));
    }

    [Fact]
    public async Task External_seller_login_answers_the_account_and_refuses_unknown_accounts_and_wrong_passwords()
    {
        // A buyer registered through registration_V2 is enough for an external seller login.
        var reg = await Register("09262000030", "External One");
        int userId = reg.GetProperty("user").GetProperty("id").GetInt32();

        var ok = await api.Post("api/Auth/ExternalSellerLogin", new { EmailOrPhoneNo = "09262000030", Password = "secret-1" });
        var wrong = await api.Post("api/Auth/ExternalSellerLogin", new { EmailOrPhoneNo = "09262000030", Password = "wrong" });
        var unknown = await api.Post("api/Auth/ExternalSellerLogin", new { EmailOrPhoneNo = "09262000097", Password = "secret-1" });

        Assert.Equal((200, 401, 401), (Status(ok), Status(wrong), Status(unknown)));
        // A successful answer is the user itself, not a body wrapping user and token.
        Assert.Equal((userId, "External One", "09262000030", 3), (Body(ok).GetProperty("id").GetInt32(), Body(ok).GetProperty("name").GetString(), Body(ok).GetProperty("phoneNo").GetString(), Body(ok).GetProperty("applicationConfigId").GetInt32()));
        Assert.Equal(("wrong password", "account not exist"), (Body(wrong).GetProperty("message").GetString(), Body(unknown).GetProperty("message").GetString()));

        // A login name is matched whole: "signin-ext-31" is not the earlier "signin-ext-310".
        int longer = (await Register("09262000031", "External Longer")).GetProperty("user").GetProperty("id").GetInt32();
        int exact = (await Register("09262000032", "External Exact")).GetProperty("user").GetProperty("id").GetInt32();
        // The UniqueId values are written straight into the database; the longer one belongs to
        // the user registered first.
        api.Db(c => { c.User.Single(x => x.Id == longer).UniqueId = "signin-ext-310"; c.User.Single(x => x.Id == exact).UniqueId = "signin-ext-31"; return c.SaveChanges(); });
        var byName = await api.Post("api/Auth/ExternalSellerLogin", new { EmailOrPhoneNo = "signin-ext-31", Password = "secret-1" });
        // The answer's loginName is the UniqueId that matched.
        Assert.Equal((200, exact, "signin-ext-31"), (Status(byName), Body(byName).GetProperty("id").GetInt32(), Body(byName).GetProperty("loginName").GetString()));
    }

    [Fact]
    public async Task Seller_account_exists_by_phone_or_email_for_active_sellers_only()
    {
        await CreateSeller("seller1@signin.test", "Mail Seller");
        await CreateSeller("09262000040", "Phone Seller");
        await Register("09262000041", "Not A Seller");

        // A registered buyer who is not a seller counts as no seller account, as does an unknown
        // e-mail.
        foreach (var (who, exists) in new[] { ("seller1@signin.test", true), ("09262000040", true), ("09262000041", false), ("ghost@signin.test", false) })
        {
            var result = await api.Post("api/Auth/IsSellerAccountExist", new { EmailOrPhoneNo = who });
            Assert.Equal(200, Status(result));
            // The answer is always 200; the result is the boolean "yes".
            Assert.Equal(exists, Body(result).GetProperty("yes").GetBoolean());
        }
    }

    [Fact]
    public async Task Login_info_answers_the_signed_in_user_with_a_stored_token_and_needs_a_token()
    {
        int sellerId = await CreateSeller("09262000050", "Info Seller");
        // Logging in, rather than using TokenFor, gives a token that is also the stored one.
        var login = await api.Post("api/Auth/sellerLogin", new { EmailOrPhoneNo = "09262000050", Password = "secret-2" });

        var result = await api.Get("api/Auth/GetLoginInfo", Body(login).GetProperty("token").GetProperty("accessToken").GetString());
        // The same call without a token must be refused.
        var anonymous = await api.Get("api/Auth/GetLoginInfo");

        Assert.Equal((200, 401), (Status(result), Status(anonymous)));
        var user = Body(result).GetProperty("user");
        // A phone seller's e-mail is answered as an empty string.
        Assert.Equal((sellerId, "Info Seller", "09262000050", ""), (user.GetProperty("id").GetInt32(), user.GetProperty("name").GetString(), user.GetProperty("phoneNo").GetString(), user.GetProperty("email").GetString()));
        await AssertStoredAndRefreshes(Body(result).GetProperty("token"), sellerId, 1);
    }

    [Fact]
    public async Task Check_user_access_answers_the_member_point_flag_only_for_the_users_own_app()
    {
        int sellerId = await CreateSeller("09262000060", "Access Seller");
        string otherAppToken;
        // A scope is needed to resolve IAuthServices from the fixture's services.
        using (var scope = api.Factory.Services.CreateScope())
        {
            var user = api.Db(c => c.User.Single(x => x.Id == sellerId));
            // This token is made for app 3 while the seller belongs to app 1.
            otherAppToken = scope.ServiceProvider.GetRequiredService<IAuthServices>().GenerateToken(user, Const.AuthConst.TOKEN_SECRET, 3).AccessToken;
        }

        // TokenFor gives a token for the seller's own app.
        var own = await api.Get("api/Auth/CheckUserAccess", api.TokenFor(sellerId));
        var other = await api.Get("api/Auth/CheckUserAccess", otherAppToken);
        var anonymous = await api.Get("api/Auth/CheckUserAccess");

        Assert.Equal((200, 200, 401), (Status(own), Status(other), Status(anonymous)));
        Assert.False(Body(own).GetProperty("getSellerAppAccess").GetProperty("isMemberpointOnly").GetBoolean());
        // For a token of another app the call still answers 200, but getSellerAppAccess is null.
        Assert.Equal(JsonValueKind.Null, Body(other).GetProperty("getSellerAppAccess").ValueKind);
    }

    [Fact]
    public async Task Api_key_check_accepts_only_an_active_stored_key()
    {
        // A key that is stored but not active must be refused.
        api.Db(c => { c.APIKey.Add(new Models.APIKey { Token = "signin-retired-key", IsActive = false }); return c.SaveChanges(); });

        // "local-api-key" is expected to be an active stored key; an empty key is also tried.
        foreach (var (key, valid) in new[] { ("local-api-key", true), ("signin-retired-key", false), ("signin-unknown-key", false), ("", false) })
        {
            var result = await api.Get("api/Auth/IsValidAPIKey?apiKey=" + key);
            Assert.Equal(200, Status(result));
            // The body is a JSON string "true" or "false", not a JSON boolean.
            Assert.Equal(valid ? "true" : "false", Body(result).GetString());
        }
    }

    [Fact]
    public async Task Call_limit_refuses_a_second_call_within_five_seconds_and_lets_one_through_after()
    {
        var first = await api.Get("api/Auth/LimitCallTest");
        // The clock starts after the first answer and the window opened before it, so waiting 5.3
        // s minus the time since then puts the third call at least 5.3 s after the window opened.
        var clock = Stopwatch.StartNew(); // the window opened before the first answer came back
        var second = await api.Get("api/Auth/LimitCallTest");
        await Task.Delay(TimeSpan.FromSeconds(5.3) - clock.Elapsed);
        var later = await api.Get("api/Auth/LimitCallTest");

        // Only the second call falls inside the five-second window.
        Assert.Equal((200, 429, 200), (Status(first), Status(second), Status(later)));
        Assert.Equal("remoteIP  ip is 127.0.0.1. localIP ip is 127.0.0.1", Body(first).GetString());
    }

    [Fact]
    public async Task Documentation_page_needs_a_documentation_login()
    {
        // The credentials "name:password" are sent as UTF-8, base64-encoded; null sends no
        // Authorization header at all.
        async Task<HttpResponseMessage> Get(string url, string credentials)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (credentials != null) request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            return await api.Client.SendAsync(request);
        }

        var none = await Get("swagger/index.html", null);
        var wrong = await Get("swagger/index.html", "docs:wrong");
        var stranger = await Get("swagger/v1/swagger.json", "stranger:docs-password");
        var page = await Get("swagger/index.html", "docs:docs-password");
        var document = await Get("swagger/v1/swagger.json", "docs:docs-password");
        // TryAddWithoutValidation lets a header that is not base64 be sent unchanged.
        var garbled = new HttpRequestMessage(HttpMethod.Get, "swagger/index.html");
        garbled.Headers.TryAddWithoutValidation("Authorization", "Basic !!!notbase64");
        var notBase64 = await api.Client.SendAsync(garbled);

        Assert.Equal(HttpStatusCode.Unauthorized, none.StatusCode);
        // A request without credentials is told to use the Basic scheme.
        Assert.Equal("Basic", none.Headers.WwwAuthenticate.Single().Scheme);
        // A wrong password, an unknown name and an unreadable header are each refused.
        Assert.Equal((HttpStatusCode.Unauthorized, HttpStatusCode.Unauthorized, HttpStatusCode.Unauthorized), (wrong.StatusCode, stranger.StatusCode, notBase64.StatusCode));
        Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (page.StatusCode, document.StatusCode));
        Assert.Contains("swagger-ui", await page.Content.ReadAsStringAsync());
        // The served document must list the sellerLogin route.
        Assert.Contains("/api/Auth/sellerLogin", await document.Content.ReadAsStringAsync());
    }
}
