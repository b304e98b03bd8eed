/*
 * Tests for the auth services and the API around them, each run against the shared "api" fixture.
 * SvcData writes the rows a test needs (apps, users, verification codes, a daily SMS counter) and
 * reads back what a send left: the SMS messages the fixture keeps and today's counter. Most tests
 * resolve IAuthServices from a fresh DI scope, call one method and compare its result with
 * expected values. Some go further: through HTTP with bearer tokens, through the XML settings
 * file, or through a private in-memory SQLite database.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Helpers;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using Auth.API.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Auth.API.Tests;

/// <summary>Set-up rows of the svc tests: apps 9001-9099, phones 09261xxxxxx, e-mails *@svc.test.</summary>
internal static class SvcData
{
    /// <summary>An application config of its own (with a verification config unless userLimit is null).</summary>
    public static void App(ApiFixture api, int id, int dailyLimit = 100, int? userLimit = 5, bool sending = false, string shortCode = null) => api.Db(c =>
    {
        // If an app with this id already exists, nothing is added and 0 is returned, so tests can
        // call this more than once with the same id.
        if (c.ApplicationConfig.Any(a => a.Id == id)) return 0;
        // The phone is "0926100" followed by the id, so app 9001 gets 09261009001.
        c.ApplicationConfig.Add(new ApplicationConfig { Id = id, Name = "Svc App " + id, PhoneNumber = "0926100" + id, DailySMSLimitCount = dailyLimit, ApiUrl = "http://127.0.0.1:5100/core/", SMSShortCodeVMG = shortCode });
        // With userLimit null the app has no Config_VerificationCode row, which is the case app
        // 9002 uses to check that SMS sending is skipped.
        if (userLimit != null)
            c.Config_VerificationCode.Add(new Config_VerificationCode { ApplicationConfigId = id, LimitPerDay = userLimit.Value, DuationMinute = 1, IsActive = true });
        if (sending)
            c.SendingSetting.Add(new SendingSetting { ApplicationConfigId = id, SendingActionTypeId = 1, IsSendEmail = true, IsSendSMS = true, IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Now });
        return c.SaveChanges();
    });

    /// <summary>A user of its own with the password "password" (buyer unless type says otherwise).</summary>
    public static User User(ApiFixture api, int appId, string name, string phone, string email = null, int type = 3) => api.Db(c =>
    {
        // CreatePasswordHash hands back a hash and its salt, and both are stored on the user so
        // VerifyPasswordHash can later check "password".
        Seed.CreatePasswordHash("password", out var hash, out var salt);
        var user = new User { ApplicationConfigId = appId, Name = name, PhoneNo = phone, Email = email, UserTypeId = type, IsActive = true, LoginMethod = "phone", CreatedDate = DateTime.Now, PasswordHash = hash, PasswordSalt = salt, CityId = 260, TownshipId = 28 };
        c.User.Add(user);
        c.SaveChanges();
        return user;
    });

    /// <summary>Verification codes already sent to the user today.</summary>
    public static void CodesToday(ApiFixture api, int userId, int count) => api.Db(c =>
    {
        // Each code gets its index appended ("111110", "111111", ...) and today's date, so every
        // row counts toward the user's limit for today.
        for (int i = 0; i < count; i++)
            c.UserVerificationCode.Add(new UserVerificationCode { UserId = userId, Code = "11111" + i, CreatedBy = userId, CreatedDate = DateTime.Now });
        return c.SaveChanges();
    });

    /// <summary>
    /// Matches on the international form of the number: the leading 0 is replaced by 95, so
    /// 09261000001 is looked up as 959261000001.
    /// </summary>
    public static async Task<List<JsonElement>> SmsTo(ApiFixture api, string phone) =>
        (await api.Kept("sms")).EnumerateArray().Where(m => m.GetProperty("To").GetString() == "95" + phone[1..]).ToList();

    /// <summary>
    /// The app filter runs in SQL, then AsEnumerable moves the date-only comparison into memory.
    /// The result is null when the app has no counter row for today, and SingleOrDefault throws if
    /// there are two.
    /// </summary>
    public static int? SmsCountToday(ApiFixture api, int appId) => api.Db(c => c.DailySMSCount
        .Where(x => x.ApplicationConfigId == appId).AsEnumerable().Where(x => x.LatestDateTime.Date == DateTime.Today).Select(x => (int?)x.Count).SingleOrDefault());

    /// <summary>A signed JWT as any issuer could write one.</summary>
    public static string Jwt(string secret, string alg, DateTime expires, params Claim[] claims) => new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
    {
        Subject = new ClaimsIdentity(claims), Issuer = AuthConst.TOKEN_ISSUER, IssuedAt = expires.AddHours(-2), NotBefore = expires.AddHours(-2), Expires = expires,
        SigningCredentials = secret == null ? null : new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secret)), alg)
    });
}

/// <summary>
/// Shares the ApiFixture with the other classes in the "api" collection, so rows written here stay
/// in the same database for them.
/// </summary>
[Collection("api")]
public class ServiceRuleTests(ApiFixture api)
{
    /// <summary>
    /// A new scope per call gives every service use its own scoped instance, which is disposed
    /// before the result is checked.
    /// </summary>
    private T With<T>(Func<IAuthServices, T> use)
    {
        using var scope = api.Factory.Services.CreateScope();
        return use(scope.ServiceProvider.GetRequiredService<IAuthServices>());
    }

    /// <summary>
    /// A key other than TOKEN_SECRET, so tokens signed with it must fail signature validation.
    /// </summary>
    private const string OtherSecret = "another-secret-that-is-long-enough-for-hmac-sha512-signing-0123456789abcdef";

    /// <summary>
    /// Salted hashing: only the same password with the same salt verifies. Two hashes of one
    /// password differ because each call makes a new salt.
    /// </summary>
    [Fact]
    public void Password_hash_accepts_the_right_password_only()
    {
        Seed.CreatePasswordHash("Svc-pass-1", out var hash, out var salt);
        Seed.CreatePasswordHash("Svc-pass-1", out var hash2, out _);

        Assert.True(With(s => s.VerifyPasswordHash("Svc-pass-1", hash, salt)));
        Assert.False(With(s => s.VerifyPasswordHash("Svc-pass-2", hash, salt)));
        Assert.NotEqual(hash, hash2);
    }

    /// <summary>
    /// Covers the token pair GenerateToken returns and the rule that GetUserIdFromAccessToken
    /// returns null, not an exception, for any token it rejects.
    /// </summary>
    [Fact]
    public void Access_token_gives_the_user_id_back_only_when_signed_right_and_in_date()
    {
        var user = SvcData.User(api, 1, "Svc Token", "09261000010", "token@svc.test");
        var token = With(s => s.GenerateToken(user, AuthConst.TOKEN_SECRET, 1));
        var id = new Claim(ClaimTypes.NameIdentifier, user.Id.ToString());

        // AccessTokenExpiration is given in seconds, so the configured minutes are multiplied by
        // 60.
        Assert.Equal(AuthConst.TOKEN_EXPIRATION_MINUTES * 60, token.AccessTokenExpiration);
        Assert.Equal(new JwtSecurityTokenHandler().ReadJwtToken(token.AccessToken).Payload.Expiration, token.TokenExpired);
        // The refresh token is Base64 text of REFRESH_TOKEN_BYTE random bytes.
        Assert.Equal(AuthConst.REFRESH_TOKEN_BYTE, Convert.FromBase64String(token.RefreshToken).Length);
        // GetUserIdFromAccessToken is called through the concrete AuthServices type.
        Assert.Equal(user.Id.ToString(), With(s => ((AuthServices)s).GetUserIdFromAccessToken(token.AccessToken, AuthConst.TOKEN_SECRET, AuthConst.TOKEN_ALG)));
        // The bad tokens are, in order: signed with another key, expired an hour ago, signed with
        // HS256 instead of the configured algorithm, and not a JWT at all.
        foreach (var bad in new[]
                 {
                     SvcData.Jwt(OtherSecret, SecurityAlgorithms.HmacSha512, DateTime.UtcNow.AddHours(1), id),
                     SvcData.Jwt(AuthConst.TOKEN_SECRET, SecurityAlgorithms.HmacSha512, DateTime.UtcNow.AddHours(-1), id),
                     SvcData.Jwt(AuthConst.TOKEN_SECRET, SecurityAlgorithms.HmacSha256, DateTime.UtcNow.AddHours(1), id),
                     "not-a-token"
                 })
            Assert.Null(With(s => ((AuthServices)s).GetUserIdFromAccessToken(bad, AuthConst.TOKEN_SECRET, AuthConst.TOKEN_ALG)));
    }

    /// <summary>
    /// Goes through HTTP, so the bearer authentication scheme is tested and not only the service
    /// method.
    /// </summary>
    [Fact]
    public async Task Bearer_scheme_lets_only_a_good_token_through_to_an_authorized_route()
    {
        var user = SvcData.User(api, 1, "Svc Bearer", "09261000011", "bearer@svc.test");
        var id = new Claim(ClaimTypes.NameIdentifier, user.Id.ToString());
        var url = $"api/Auth/getuserinfo?userId={user.Id}&applicationConfigId=1";

        var good = await api.Get(url, api.TokenFor(user.Id));
        Assert.Equal(200, good.GetProperty("status").GetInt32());
        // The name is compared in lower case only.
        Assert.Equal("svc bearer", good.GetProperty("body").GetProperty("name").GetString().ToLower());
        // Each of these must get 401: a wrong key, an expired token, and an unsigned token (null
        // secret makes SvcData.Jwt leave out signing credentials).
        foreach (var bad in new[]
                 {
                     SvcData.Jwt(OtherSecret, SecurityAlgorithms.HmacSha512, DateTime.UtcNow.AddHours(1), id),
                     SvcData.Jwt(AuthConst.TOKEN_SECRET, SecurityAlgorithms.HmacSha512, DateTime.UtcNow.AddHours(-1), id),
                     SvcData.Jwt(null, null, DateTime.UtcNow.AddHours(1), id)
                 })
            Assert.Equal(401, (await api.Get(url, bad)).GetProperty("status").GetInt32());
    }

    /// <summary>
    /// Only a bare address passes. A display-name form, a string without "@", empty and null all
    /// give false.
    /// </summary>
    [Theory]
    [InlineData("someone@svc.test", true)]
    [InlineData("Some One <someone@svc.test>", false)]
    [InlineData("someone.svc.test", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void Email_is_valid_only_as_a_bare_address(string email, bool valid) =>
        Assert.Equal(valid, With(s => s.ValidateEmail(email)));

    /// <summary>
    /// Which prefix means which operator depends on the number's length. Eleven digits use 098,
    /// 097, 096, 0926 and 0935. Ten digits use 0941 and 0931, and nine digits use 0920 and 0931.
    /// Other prefixes, the 95 country-code form and too-short numbers give "Unknown".
    /// </summary>
    [Theory]
    [InlineData("09981234567", "Ooredoo")]
    [InlineData("09791234567", "Telenor")]
    [InlineData("09691234567", "Mytel")]
    [InlineData("09261234567", "Mpt")]
    [InlineData("09351234567", "Mectel")]
    [InlineData("0941123456", "Mpt")]
    [InlineData("0931234567", "Mectel")]
    [InlineData("092012345", "Mpt")]
    [InlineData("093123456", "Mectel")]
    [InlineData("0911234567", "Unknown")]
    [InlineData("959261234567", "Unknown")]
    [InlineData("0926123", "Unknown")]
    public void Operator_follows_the_prefix_table_of_the_number_length(string phone, string expected) =>
        Assert.Equal(expected, With(s => s.CheckOperators(phone)));

    /// <summary>
    /// The result is (current - previous) * 100 / previous in integer division. For 11 and 3 that
    /// is 800 / 3 = 266. A previous value of 0 always gives 100, even when current is 0.
    /// </summary>
    [Theory]
    [InlineData(15, 10, 50)]
    [InlineData(5, 10, -50)]
    [InlineData(11, 3, 266)]
    [InlineData(0, 0, 100)]
    [InlineData(7, 0, 100)]
    public void Percent_is_the_truncated_change_and_100_from_nothing(int current, int previous, int expected) =>
        Assert.Equal(expected, With(s => s.CalculatePercent(current, previous)));

    /// <summary>
    /// Each step rounds in its own way: 90 seconds gives "1 minute ago", 1.5 hours gives "1 hour
    /// ago", 25 hours gives "yesterday", and 8 days gives "2 weeks ago". Past 31 days, or in the
    /// future, the result is null.
    /// </summary>
    [Theory]
    [InlineData(0, "just now")]
    [InlineData(-90, "1 minute ago")]
    [InlineData(-600, "10 minutes ago")]
    [InlineData(-5400, "1 hour ago")]
    [InlineData(-5 * 3600, "5 hours ago")]
    [InlineData(-25 * 3600, "yesterday")]
    [InlineData(-3 * 86400, "3 days ago")]
    [InlineData(-8 * 86400, "2 weeks ago")]
    [InlineData(-31 * 86400, null)]
    [InlineData(2 * 86400, null)]
    public void Pretty_date_names_the_time_passed_within_a_month(int seconds, string expected) =>
        Assert.Equal(expected, With(s => s.GetPrettyDate(DateTime.Now.AddSeconds(seconds))));

    /// <summary>
    /// Sends through a service from its own scope and returns the raw reply text: a gateway
    /// response, "" when skipped, or a limit message.
    /// </summary>
    private async Task<string> Sms(User user, string text, int appId)
    {
        using var scope = api.Factory.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IAuthServices>().SendSMSMessage(user.PhoneNo, text, user.Id, appId);
    }

    [Fact]
    public async Task Sms_skips_tester_accounts_and_apps_without_a_verification_config()
    {
        SvcData.App(api, 9001);
        SvcData.App(api, 9002, userLimit: null);
        var tester = SvcData.User(api, 9001, "NorberaTest Svc", "09261000001");
        var plain = SvcData.User(api, 9002, "Svc No Config", "09261000002");

        Assert.Equal("", await Sms(tester, "svc tester", 9001));
        Assert.Equal("", await Sms(plain, "svc no config", 9002));

        Assert.Empty(await SvcData.SmsTo(api, "09261000001"));
        Assert.Empty(await SvcData.SmsTo(api, "09261000002"));
        Assert.Null(SvcData.SmsCountToday(api, 9001));
        Assert.Null(SvcData.SmsCountToday(api, 9002));
    }

    [Fact]
    public async Task Sms_goes_out_up_to_the_app_daily_limit_and_is_refused_past_it()
    {
        // The counter starts at today's count of 2 with a limit of 2. The first send still goes
        // out and raises it to 3, so sending is refused only once the count exceeds the limit.
        SvcData.App(api, 9003, dailyLimit: 2);
        api.Db(c => { c.DailySMSCount.Add(new DailySMSCount { ApplicationConfigId = 9003, Count = 2, LatestDateTime = DateTime.Now }); return c.SaveChanges(); });
        var user = SvcData.User(api, 9003, "Svc App Limit", "09261000003");

        Assert.Contains("\"errorCode\":0", await Sms(user, "svc at the limit", 9003));
        Assert.Equal(3, SvcData.SmsCountToday(api, 9003));
        // The refusal message starts with the app's name, and the counter and the kept messages
        // are left unchanged.
        Assert.Equal("Svc App 9003 exceed limit today", await Sms(user, "svc past the limit", 9003));

        Assert.Equal(3, SvcData.SmsCountToday(api, 9003));
        Assert.Equal(new[] { "svc at the limit" }, (await SvcData.SmsTo(api, "09261000003")).Select(m => m.GetProperty("Message").GetString()));
    }

    [Fact]
    public async Task Sms_keeps_to_the_user_daily_limit_before_and_after_the_app_has_a_counter_for_today()
    {
        SvcData.App(api, 9004, userLimit: 2);
        SvcData.App(api, 9005, userLimit: 2);
        var atLimit = SvcData.User(api, 9004, "Svc User At Limit", "09261000004");
        var overLimit = SvcData.User(api, 9005, "Svc User Over Limit", "09261000005");
        SvcData.CodesToday(api, atLimit.Id, 2);
        SvcData.CodesToday(api, overLimit.Id, 3);

        Assert.Equal("exceed limit today", await Sms(overLimit, "svc over", 9005));
        Assert.Null(SvcData.SmsCountToday(api, 9005));
        Assert.Contains("\"errorCode\":0", await Sms(atLimit, "svc at", 9004));
        // The first accepted send for app 9004 creates today's counter row with count 1.
        Assert.Equal(1, SvcData.SmsCountToday(api, 9004));
        // A third code pushes this user past the limit, so the next send is refused even though a
        // counter row now exists.
        SvcData.CodesToday(api, atLimit.Id, 1);
        Assert.Equal("exceed limit today", await Sms(atLimit, "svc counter row", 9004));

        Assert.Equal(1, SvcData.SmsCountToday(api, 9004));
        Assert.Single(await SvcData.SmsTo(api, "09261000004"));
        Assert.Empty(await SvcData.SmsTo(api, "09261000005"));
    }

    [Fact]
    public void Settings_are_read_from_the_config_file_next_to_the_program()
    {
        // Reads the expected values straight from the Auth element of the XML file copied next to
        // the test binaries.
        var auth = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Config", "AppSetting.config")).Element("Auth");
        // Walks a dotted path through nested elements, so "smsMessages-VMG.url" reads
        // Auth/smsMessages-VMG/url.
        string Value(string path) => path.Split('.').Aggregate(auth, (e, name) => e.Element(name)).Value;

        // The constants are loaded again before they are compared, so they reflect the file as it
        // is now.
        AuthConst.loadConfigData();

        Assert.Equal(Value("tokenSecret"), AuthConst.TOKEN_SECRET);
        Assert.Equal(Value("alg"), AuthConst.TOKEN_ALG);
        Assert.Equal(double.Parse(Value("tokenExpirationMin")), AuthConst.TOKEN_EXPIRATION_MINUTES);
        Assert.Equal(bool.Parse(Value("validateLifetime")), AuthConst.TOKEN_VALIDATELIFETIME);
        Assert.Equal(bool.Parse(Value("smsMessages-VMG.useVMG")), AuthConst.MESSAGE_USE_VMG);
        Assert.Equal(bool.Parse(Value("smsMessages-SMSPoh.useSMSPoh")), AuthConst.MESSAGE_USE_SMS_PHO);
        Assert.Equal(Value("smsMessages-VMG.url"), AuthConst.MESSAGE_VMG_URL);
        Assert.Equal(Value("emailMessges.port"), AuthConst.EMAIL_PORT);
        Assert.Equal(Value("aws.imgHosted"), AuthConst.AWS_IMG_HOSTED);
        Assert.Equal(Value("Logger.loggerservice"), AuthConst.LOGGER_SERVICE_PATH);
        Assert.Equal(Value("membercard.secretkey"), AuthConst.MEMBER_CARD_SECRETKEY);
        Assert.Equal(int.Parse(Value("Role.staff")), AuthConst.ROLE_STAFF);
        Assert.Equal(int.Parse(Value("userTypeBuyer")), AuthConst.USER_TYPE_BUYER);
        Assert.Equal(Value("norberatester"), AuthConst.NORBERATESTER);
        Assert.Equal(("password", "password"), (Value("seedUserPassword"), AuthConst.SEED_USER_PASSWORD));
        // This list is not read from the file. It has to equal exactly 15 and 3.
        Assert.Equal(new List<int> { 15, 3 }, AuthConst.AUTH_APP_CONFIG_ID_LIST);
    }

    [Fact]
    public void Member_card_token_decodes_with_its_key_and_not_when_tampered_or_expired()
    {
        var token = MemberCardToken.EncodeHS256(new Dictionary<string, object> { ["UserId"] = 926101 });
        var parts = token.Split('.');
        string Segment(object o) => Base64UrlEncoder.Encode(JsonConvert.SerializeObject(o));

        Assert.Equal(926101, (int)JObject.Parse(MemberCardToken.DecodeHS256(token))["UserId"]);
        // DecodeHS256NoKey takes a JSON object whose "payload" property holds the token and gives
        // the same result as DecodeHS256.
        Assert.Equal(MemberCardToken.DecodeHS256(token), MemberCardToken.DecodeHS256NoKey(JsonConvert.SerializeObject(new { payload = token })));
        // Keeps the original header and signature but swaps the payload for one with UserId 1, so
        // the signature no longer matches.
        Assert.Null(MemberCardToken.DecodeHS256(parts[0] + "." + Segment(new { UserId = 1 }) + "." + parts[2]));
        // An exp five minutes in the past makes a freshly signed token decode to null.
        Assert.Null(MemberCardToken.DecodeHS256(MemberCardToken.EncodeHS256(new Dictionary<string, object>
            { ["UserId"] = 926101, ["exp"] = DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeSeconds() })));
    }

    [Fact]
    public void SeedUser_fills_an_empty_user_table_and_leaves_a_filled_one_alone()
    {
        // The connection stays open for the whole test, because an in-memory SQLite database lives
        // only while its connection is open.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var empty = new AuthContext(new DbContextOptionsBuilder<AuthContext>().UseSqlite(connection).Options);
        // Migrate builds the schema in the empty database before seeding.
        empty.Database.Migrate();
        var file = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Context", "UserSeed.json")));

        Seed.SeedUser(empty);

        // Ordering by Id lets the users be compared with the seed file's entries in file order.
        var users = empty.User.AsNoTracking().OrderBy(u => u.Id).ToList();
        // Seeded names are stored in lower case, while e-mails are kept as they are in the file.
        Assert.Equal(file.Select(u => ((string)u["Name"]).ToLower()), users.Select(u => u.Name));
        Assert.Equal(file.Select(u => (string)u["Email"]), users.Select(u => u.Email));
        Assert.All(users, u => Assert.True(With(s => s.VerifyPasswordHash("password", u.PasswordHash, u.PasswordSalt))));
        Assert.All(users, u => Assert.Equal(DateTime.Today, u.CreatedDate));
        // Every user has a different salt, so no two seeded users share a salt.
        Assert.Equal(users.Count, users.Select(u => Convert.ToBase64String(u.PasswordSalt)).Distinct().Count());

        var firstEmail = (string)file[0]["Email"];
        // Against the fixture's database, which already holds users, SeedUser must add nothing:
        // the row count stays the same and the file's first e-mail appears once.
        api.Db(shared =>
        {
            var before = shared.User.AsNoTracking().Select(u => new { u.Id, u.PasswordHash }).ToList();
            Seed.SeedUser(shared);
            Assert.Equal(before.Count, shared.User.Count());
            Assert.Equal(1, shared.User.Count(u => u.Email == firstEmail));
            return before.Count;
        });
    }
}
