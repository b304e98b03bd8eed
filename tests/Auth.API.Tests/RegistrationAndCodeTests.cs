/*
 * Runs registration, code verification, password reset and code resending through the routes. Apps
 * with known code and SMS limits are seeded once, and every limit the tests hit is traced from
 * those numbers. Helpers post the forms, read the stored codes newest last, and filter the kept
 * mails and SMS by recipient. A test that needs time to pass moves this user's codes back with
 * Backdate instead of waiting. Many checks pair the HTTP status with the body message, and then
 * read the stored rows to show what a refusal left unchanged.
 */
using System.Text.Json;
using Auth.API.Models;

namespace Auth.API.Tests;

/// <summary>
/// Registration, verification codes and passwords (issue 6). Own data: phones 09263xxxxxx, e-mails
/// *@codes.test, apps 9101 (codes, 1 minute between codes), 9102 (2 codes a day, no wait),
/// 9103 (daily SMS limit 0) and 9104 (no verification-code settings).
/// </summary>
[Collection("api")]
public class RegistrationAndCodeTests(ApiFixture api)
{
    private const string A = "api/Auth/";
    /// <summary>
    /// Static, so one lock covers every test instance of the class and the check-then-add in
    /// EnsureApps runs for one caller at a time.
    /// </summary>
    private static readonly object SetUpLock = new();

    private void EnsureApps()
    {
        lock (SetUpLock)
            api.Db(ctx =>
            {
                // All four apps are added in one SaveChanges, so finding 9101 means the rest exist
                // and later calls do nothing.
                if (ctx.ApplicationConfig.Any(x => x.Id == 9101)) return 0;
                // Each tuple gives the app id, DailySMSLimitCount, LimitPerDay and DuationMinute.
                foreach (var (id, smsLimit, perDay, wait) in new[] { (9101, 100, 10, 1), (9102, 100, 2, 0), (9103, 0, 5, 0) })
                {
                    ctx.ApplicationConfig.Add(new ApplicationConfig { Id = id, Name = "Codes " + id, PhoneNumber = "0926300" + id, DailySMSLimitCount = smsLimit, ApiUrl = "http://127.0.0.1:5100/core/" });
                    ctx.Config_VerificationCode.Add(new Config_VerificationCode { Id = id, ApplicationConfigId = id, LimitPerDay = perDay, DuationMinute = wait, IsActive = true });
                    ctx.SendingSetting.Add(new SendingSetting { Id = id, ApplicationConfigId = id, SendingActionTypeId = 1, IsSendEmail = true, IsSendSMS = true, IsActive = true, CreatedDate = DateTime.Now });
                }
                // App 9104 gets a sending setting but no Config_VerificationCode row.
                ctx.ApplicationConfig.Add(new ApplicationConfig { Id = 9104, Name = "Codes 9104", PhoneNumber = "09263009104", DailySMSLimitCount = 100, ApiUrl = "http://127.0.0.1:5100/core/" });
                ctx.SendingSetting.Add(new SendingSetting { Id = 9104, ApplicationConfigId = 9104, SendingActionTypeId = 1, IsSendEmail = true, IsSendSMS = true, IsActive = true, CreatedDate = DateTime.Now });
                return ctx.SaveChanges();
            });
    }

    /// <summary>
    /// Email and LoginName are added only when given, so the route sees them absent rather than
    /// empty.
    /// </summary>
    private static MultipartFormDataContent Form(int app, string who, string name, string password = "pw-one", string email = null, string loginName = null)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(app.ToString()), "ApplicationConfigId" }, { new StringContent(who), "EmailOrPhoneNo" },
            { new StringContent(name), "Name" }, { new StringContent(password), "Password" }, { new StringContent("1"), "Language" }
        };
        if (email != null) form.Add(new StringContent(email), "Email");
        if (loginName != null) form.Add(new StringContent(loginName), "LoginName");
        return form;
    }

    private static int Status(JsonElement r) => r.GetProperty("status").GetInt32();
    private static JsonElement Body(JsonElement r) => r.GetProperty("body");
    private static string Message(JsonElement r) => Body(r).GetProperty("message").GetString();
    private static int UserId(JsonElement r) => Body(r).GetProperty("user").GetProperty("id").GetInt32();

    private User StoredUser(int id) => api.Db(ctx => ctx.User.Single(x => x.Id == id));
    /// <summary>
    /// Ordered by Id, so Last is the newest code, the one a later verify should match.
    /// </summary>
    private List<UserVerificationCode> Codes(int userId) => api.Db(ctx => ctx.UserVerificationCode.Where(x => x.UserId == userId).OrderBy(x => x.Id).ToList());
    private string LastCode(int userId) => Codes(userId).Last().Code;

    /// <summary>
    /// Moves every code of the user back by the given minutes. For example, Backdate(id, 10) makes
    /// a code just created look ten minutes old, which passes the one-minute wait and the expiry
    /// alike.
    /// </summary>
    private void Backdate(int userId, int minutes) => api.Db(ctx =>
    {
        foreach (var c in ctx.UserVerificationCode.Where(x => x.UserId == userId)) c.CreatedDate = c.CreatedDate.AddMinutes(-minutes);
        return ctx.SaveChanges();
    });

    private async Task<List<JsonElement>> Mails(string to) =>
        (await api.Kept("mail")).EnumerateArray().Where(m => m.GetProperty("To").EnumerateArray().Any(t => t.GetString() == to)).ToList();

    /// <summary>
    /// Kept SMS replace the leading 0 with country code 95, so "09263000101" is looked up as
    /// "959263000101".
    /// </summary>
    private async Task<List<JsonElement>> Sms(string phone) =>
        (await api.Kept("sms")).EnumerateArray().Where(m => m.GetProperty("To").GetString() == "95" + phone[1..]).ToList();

    /// <summary>
    /// Returns only the HTTP status, which is enough to tell whether a password signs in.
    /// </summary>
    private async Task<int> Login(int app, string who, string password, string type = "buyer") =>
        Status(await api.Post(A + "login", new { EmailOrPhoneNo = who, Password = password, UserType = type, ApplicationConfigId = app, Language = 1 }));

    private Task<JsonElement> Verify(string route, int userId, int app, string code) =>
        api.Post(A + route, new { UserId = userId, ApplicationConfigId = app, Code = code, Language = 1 });

    private Task<JsonElement> Forgot(string who, int app) => api.Post(A + "forgotpassword", new { EmailOrPhoneNo = who, ApplicationConfigId = app, Language = 1 });
    private Task<JsonElement> Resend(int userId, int app, string who) => api.Post(A + "resendcode", new { UserId = userId, ApplicationConfigId = app, EmailOrPhoneNo = who });

    /// <summary>An active buyer made through registration_V2.</summary>
    private async Task<int> ActiveBuyer(int app, string who, string name = "Codes Buyer", string password = "pw-one")
    {
        // registration_V2 stores the user active, so no verify call follows.
        var r = await api.Post(A + "registration_V2", Form(app, who, name, password));
        Assert.Equal(200, Status(r));
        return UserId(r);
    }

    /// <summary>An active seller made through registrationseller and verifyregister.</summary>
    private async Task<(int Id, string Password)> ActiveSeller(int app, string who)
    {
        // Without LoginName the seller would get no chosen registration number. Prefixing the
        // login keeps the names unique per test.
        var r = await api.Post(A + "registrationseller", Form(app, who, "Codes Seller", loginName: "codes-" + who));
        Assert.Equal(200, Status(r));
        int id = UserId(r);
        Assert.Equal(200, Status(await Verify("verifyregister", id, app, LastCode(id))));
        // The generated password comes only from the registration answer, so it is returned for
        // later logins.
        return (id, Body(r).GetProperty("user").GetProperty("password").GetString());
    }

    [Fact]
    public async Task Registration_by_email_and_phone_stores_inactive_buyers_and_mails_the_code()
    {
        EnsureApps();
        var byMail = await api.Post(A + "registration", Form(9101, "reg1@codes.test", "Reg Mail"));
        var byPhone = await api.Post(A + "registration", Form(9101, "09263000101", "Reg Phone"));

        Assert.Equal(200, Status(byMail));
        Assert.Equal(200, Status(byPhone));
        Assert.Equal("reg1@codes.test", Body(byMail).GetProperty("user").GetProperty("email").GetString());
        Assert.Equal("09263000101", Body(byPhone).GetProperty("user").GetProperty("phoneNo").GetString());
        var mailUser = StoredUser(UserId(byMail));
        var phoneUser = StoredUser(UserId(byPhone));
        Assert.False(mailUser.IsActive);
        Assert.False(phoneUser.IsActive);
        // User type 3 is the buyer type the other tests also expect for buyers.
        Assert.Equal(("email", 3, "Reg Mail"), (mailUser.LoginMethod, mailUser.UserTypeId, mailUser.Name));
        Assert.Equal(("phone", 9101), (phoneUser.LoginMethod, phoneUser.ApplicationConfigId));
        var code = Assert.Single(Codes(mailUser.Id)).Code;
        // Codes are six digits.
        Assert.Matches("^[0-9]{6}$", code);
        var mail = Assert.Single(await Mails("reg1@codes.test"));
        Assert.Equal("Welcome", mail.GetProperty("Subject").GetString());
        // The body text includes the user's name and a CRLF line break, so the whole sentence is
        // matched.
        Assert.Contains($"Hello Reg Mail,\r\nYour code to finish the registration is {code}.", mail.GetProperty("Body").GetString());
        // The phone path stores its code and sends nothing (only e-mail registrations send here).
        Assert.Single(Codes(phoneUser.Id));
        Assert.Empty(await Sms("09263000101"));
    }

    [Fact]
    public async Task Registration_gives_app_2_buyers_consecutive_registration_numbers()
    {
        // App 2 gives buyers nine-digit, zero-padded registration numbers.
        var first = await api.Post(A + "registration", Form(2, "09263000201", "Numbered One"));
        // A seller's registration number is its login name: the buyers' numbers skip it.
        Assert.Equal(200, Status(await api.Post(A + "registrationseller", Form(2, "09263000202", "Numbered Seller", loginName: "codes-numbered"))));
        var second = await api.Post(A + "registration", Form(2, "reg2@codes.test", "Numbered Two"));
        // This mail seller is sent without a LoginName.
        var mailSeller = await api.Post(A + "registrationseller", Form(2, "seller2@codes.test", "Numbered Mail Seller"));
        var third = await api.Post(A + "registration_V2", Form(2, "reg3@codes.test", "Numbered Three"));

        Assert.Equal((200, 200, 200), (Status(second), Status(mailSeller), Status(third)));
        var one = StoredUser(UserId(first)).UniqueId;
        var two = StoredUser(UserId(second)).UniqueId;
        Assert.Matches("^[0-9]{9}$", one);
        // Consecutive buyers differ by one. For example, 000000041 is followed by 000000042.
        Assert.Equal((int.Parse(one) + 1).ToString().PadLeft(9, '0'), two);
        var next = (int.Parse(two) + 1).ToString().PadLeft(9, '0');
        // The mail seller and the next buyer are both expected to hold the same following number.
        Assert.Equal((next, next), (StoredUser(UserId(mailSeller)).UniqueId, StoredUser(UserId(third)).UniqueId));
    }

    [Fact]
    public async Task Registration_refuses_bad_input_and_taken_accounts_and_creates_no_user_for_app_1()
    {
        EnsureApps();
        await ActiveBuyer(9101, "09263000301");
        await ActiveBuyer(9101, "taken@codes.test");

        // Each pair is a login and the 401 message expected for it: a malformed e-mail, a short
        // phone number, and two logins made just above.
        var cases = new[]
        {
            ("not-an-email", "Enter the correct Email."), ("0111", "Enter the correct Phone Number!"),
            ("09263000301", "Phone Number already registered. Please Login."), ("taken@codes.test", "Email already registered. Please Login.")
        };
        foreach (var (who, message) in cases)
        {
            var r = await api.Post(A + "registration", Form(9101, who, "Refused"));
            Assert.Equal((401, message), (Status(r), Message(r)));
        }
        // No refused case stored a user.
        Assert.False(api.Db(ctx => ctx.User.Any(x => x.Name == "Refused")));

        var app1 = await api.Post(A + "registration", Form(1, "app1@codes.test", "App One"));
        // App 1 answers 200 with user id 0 and stores no row.
        Assert.Equal((200, 0), (Status(app1), UserId(app1)));
        Assert.False(api.Db(ctx => ctx.User.Any(x => x.Email == "app1@codes.test")));
    }

    [Fact]
    public async Task Registration_V2_stores_active_buyers_and_hands_out_the_stored_token()
    {
        EnsureApps();
        var byMail = await api.Post(A + "registration_V2", Form(9101, "v2@codes.test", "Version Two"));
        // A phone registration can also carry an e-mail, which is stored beside the number.
        var byPhone = await api.Post(A + "registration_V2", Form(9101, "09263000401", "Version Two Phone", email: "v2phone@codes.test"));

        Assert.Equal((200, "success"), (Status(byMail), Message(byMail)));
        foreach (var r in new[] { byMail, byPhone })
        {
            int id = UserId(r);
            var user = api.Db(ctx => ctx.User.Where(x => x.Id == id).Select(x => new { x.IsActive, x.UserToken.RefreshToken }).Single());
            var token = Body(r).GetProperty("userToken");
            Assert.True(user.IsActive);
            // V2 users are active, yet their phone record is not verified.
            Assert.False(api.Db(ctx => ctx.UserPhoneVerify.Single(v => v.UserId == id).IsVerified));
            Assert.Equal(token.GetProperty("refreshToken").GetString(), user.RefreshToken);
            // The stored refresh token, together with the access token from the answer, passes the
            // refreshtoken route.
            var refreshed = await api.Post(A + "refreshtoken", new { AccessToken = token.GetProperty("accessToken").GetString(), RefreshToken = user.RefreshToken, ApplicationConfigId = 9101 });
            Assert.Equal(200, Status(refreshed));
        }
        var phoneUser = StoredUser(UserId(byPhone));
        Assert.Equal(("09263000401", "v2phone@codes.test", "phone"), (phoneUser.PhoneNo, phoneUser.Email, phoneUser.LoginMethod));
        Assert.Equal(200, await Login(9101, "v2@codes.test", "pw-one"));
        // Both new users were sent to the member point service.
        var members = (await api.Kept("memberpoint")).EnumerateArray().Select(m => m.GetProperty("UserId").GetInt32()).ToList();
        Assert.Contains(UserId(byMail), members);
        Assert.Contains(UserId(byPhone), members);

        var app1 = await api.Post(A + "registration_V2", Form(1, "v2app1@codes.test", "App One"));
        Assert.Equal((200, 0), (Status(app1), UserId(app1)));
        // App 1 answers with no user and a null userToken.
        Assert.Equal(JsonValueKind.Null, Body(app1).GetProperty("userToken").ValueKind);

        // An e-mail already held by another user is refused even when the login is a different
        // address.
        var sameMail = await api.Post(A + "registration_V2", Form(9101, "v2other@codes.test", "Same Mail", email: "v2@codes.test"));
        Assert.Equal((401, "Email already registered. Please Login."), (Status(sameMail), Message(sameMail)));
        var broken = Form(9101, "v2broken@codes.test", "Broken Picture");
        // Three bytes are not a valid picture, so this registration fails with HTTP 500.
        broken.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "File", "me.png");
        Assert.Equal(500, Status(await api.Post(A + "registration_V2", broken)));
        // The same login then registers, which shows the failed attempt left no user behind.
        Assert.Equal(200, Status(await api.Post(A + "registration_V2", Form(9101, "v2broken@codes.test", "Broken Picture"))));
    }

    [Fact]
    public async Task CreateBuyerBySeller_needs_a_seller_token_and_logs_the_new_buyer_as_active()
    {
        EnsureApps();
        int sellerId = api.Db(ctx => ctx.User.Single(x => x.Email == "seller@shop1.local").Id);
        int buyerId = api.Db(ctx => ctx.User.Single(x => x.Email == "buyer@shop1.local").Id);

        // A buyer's token is refused and no user is made for the number.
        var refused = await api.Post(A + "CreateBuyerBySeller", Form(9101, "09263000502", "Quick Refused"), api.TokenFor(buyerId));
        var made = await api.Post(A + "CreateBuyerBySeller", Form(9101, "09263000501", "Quick Buyer"), api.TokenFor(sellerId));

        Assert.Equal(401, Status(refused));
        Assert.False(api.Db(ctx => ctx.User.Any(x => x.PhoneNo == "09263000502")));
        Assert.Equal(200, Status(made));
        var buyer = StoredUser(UserId(made));
        // The new buyer records the seller as CreatedBy, has type 3 and is already active.
        Assert.Equal((sellerId, 3, true), (buyer.CreatedBy, buyer.UserTypeId, buyer.IsActive));
        // An activity log call to the core names the new buyer.
        Assert.Contains((await api.Kept("core")).EnumerateArray(), k =>
            k.GetProperty("Kind").GetString() == "AddOnlineActivitylog" && k.GetProperty("UserId").GetInt32() == buyer.Id);
        var app1 = await api.Post(A + "CreateBuyerBySeller", Form(1, "09263000503", "Quick App One"), api.TokenFor(sellerId));
        Assert.Equal((200, 0), (Status(app1), UserId(app1)));
    }

    [Fact]
    public async Task Registrationseller_stores_inactive_sellers_whose_generated_password_signs_in_after_verifying()
    {
        EnsureApps();
        var byPhone = await api.Post(A + "registrationseller", Form(9101, "09263000601", "Seller Phone", loginName: "codes-seller"));
        var byMail = await api.Post(A + "registrationseller", Form(9101, "seller6@codes.test", "Seller Mail"));

        Assert.Equal(200, Status(byPhone));
        var phoneSeller = StoredUser(UserId(byPhone));
        var mailSeller = StoredUser(UserId(byMail));
        // A phone seller gets type 2, stays inactive, takes its login name as UniqueId, and gets
        // city 260 with township 27.
        Assert.Equal((2, false, "codes-seller", 260, 27), (phoneSeller.UserTypeId, phoneSeller.IsActive, phoneSeller.UniqueId, phoneSeller.CityId, phoneSeller.TownshipId));
        Assert.Equal((2, false, "email"), (mailSeller.UserTypeId, mailSeller.IsActive, mailSeller.LoginMethod));
        var code = LastCode(mailSeller.Id);
        Assert.Contains(code, Assert.Single(await Mails("seller6@codes.test")).GetProperty("Body").GetString());

        string password = Body(byMail).GetProperty("user").GetProperty("password").GetString();
        // The generated password has six characters.
        Assert.Equal(6, password.Length);
        // The seller cannot sign in before verifying, even with the right password.
        Assert.Equal(401, await Login(9101, "seller6@codes.test", password, "seller"));
        Assert.Equal(200, Status(await Verify("verifyregister", mailSeller.Id, 9101, code)));
        Assert.Equal(200, await Login(9101, "seller6@codes.test", password, "seller"));

        var bad = await api.Post(A + "registrationseller", Form(9101, "0111", "Seller Bad"));
        // The Language is 1 here, yet the seller route answers the bad phone number with this
        // text.
        Assert.Equal((401, "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ"), (Status(bad), Message(bad)));
    }

    [Fact]
    public async Task Verifyregister_activates_with_the_right_code_and_refuses_wrong_expired_or_unknown()
    {
        EnsureApps();
        int mailId = UserId(await api.Post(A + "registration", Form(9101, "verify@codes.test", "Verify Mail")));
        int phoneId = UserId(await api.Post(A + "registration", Form(9101, "09263000701", "Verify Phone")));
        int lateId = UserId(await api.Post(A + "registration", Form(9101, "09263000702", "Verify Late")));
        // Ten minutes back puts this code past its expiry.
        Backdate(lateId, 10);

        var wrong = await Verify("verifyregister", mailId, 9101, "wrong");
        // App 9102 has no such user, so the right code is refused as an invalid UserId.
        var unknown = await Verify("verifyregister", mailId, 9102, LastCode(mailId));
        var late = await Verify("verifyregister", lateId, 9101, LastCode(lateId));
        Assert.Equal((401, "ထည့်သွင်းသည့် OTP မှာ မှားယွင်းနေပါသည်။"), (Status(wrong), Message(wrong)));
        Assert.Equal((401, "Invalid UserId."), (Status(unknown), Message(unknown)));
        Assert.Equal((401, "OTP code has expired. Please try again."), (Status(late), Message(late)));
        Assert.False(StoredUser(mailId).IsActive);
        // Neither refused user was activated.
        Assert.False(StoredUser(lateId).IsActive);

        var ok = await Verify("verifyregister", mailId, 9101, LastCode(mailId));
        var okPhone = await Verify("verifyregister", phoneId, 9101, LastCode(phoneId));
        Assert.Equal(200, Status(ok));
        Assert.Equal(200, Status(okPhone));
        var stored = api.Db(ctx => ctx.User.Where(x => x.Id == mailId).Select(x => new { x.IsActive, x.UserToken.RefreshToken }).Single());
        Assert.True(stored.IsActive);
        // The answer's refresh token is the one stored for the user.
        Assert.Equal(Body(ok).GetProperty("token").GetProperty("refreshToken").GetString(), stored.RefreshToken);
        Assert.True(api.Db(ctx => ctx.UserPhoneVerify.Single(x => x.UserId == phoneId).IsVerified));
        // Only the phone registration gets a phone record after verifying.
        Assert.False(api.Db(ctx => ctx.UserPhoneVerify.Any(x => x.UserId == mailId)));
        Assert.Contains((await api.Kept("memberpoint")).EnumerateArray(), m => m.GetProperty("UserId").GetInt32() == phoneId);
        Assert.Equal(200, await Login(9101, "09263000701", "pw-one"));
    }

    [Fact]
    public async Task Forgotpassword_sends_a_new_code_by_mail_or_sms_and_verifycode_checks_it()
    {
        EnsureApps();
        int mailId = await ActiveBuyer(9101, "forgot@codes.test", "Forgot Mail");
        int phoneId = await ActiveBuyer(9101, "09263000801", "Forgot Phone");

        var byMail = await Forgot("forgot@codes.test", 9101);
        var byPhone = await Forgot("09263000801", 9101);

        Assert.Equal((200, mailId), (Status(byMail), UserId(byMail)));
        Assert.Equal((200, phoneId), (Status(byPhone), UserId(byPhone)));
        // Both answers leave token null. A token is given only after verifycode.
        Assert.Equal((JsonValueKind.Null, JsonValueKind.Null), (Body(byMail).GetProperty("token").ValueKind, Body(byPhone).GetProperty("token").ValueKind));
        string mailCode = LastCode(mailId), phoneCode = LastCode(phoneId);
        var mail = Assert.Single(await Mails("forgot@codes.test"));
        Assert.Equal("Your password reset code", mail.GetProperty("Subject").GetString());
        Assert.Contains($"Your code to reset the password is {mailCode}.", mail.GetProperty("Body").GetString());
        var sms = Assert.Single(await Sms("09263000801"));
        // The SMS text is "{app name}: your code is {code}. Help: {app phone}", built from the app
        // row seeded in EnsureApps.
        Assert.Equal(("VMG", $"Codes 9101: your code is {phoneCode}. Help: 09263009101"), (sms.GetProperty("Gateway").GetString(), sms.GetProperty("Message").GetString()));

        // App 9101 waits 1 minute between codes, so a second request at once is refused.
        var tooSoon = await Forgot("09263000801", 9101);
        Assert.Equal((400, "please wait 1 minute"), (Status(tooSoon), Message(tooSoon)));

        var wrong = await Verify("verifycode", phoneId, 9101, "000000x");
        Assert.Equal((401, "The input OTP is invalid."), (Status(wrong), Message(wrong)));
        var right = await Verify("verifycode", phoneId, 9101, phoneCode);
        Assert.Equal((200, "Success", phoneId), (Status(right), Message(right), UserId(right)));
        // A right code returns a token whose refresh token is then stored.
        Assert.Equal(Body(right).GetProperty("token").GetProperty("refreshToken").GetString(), api.Db(ctx => ctx.UserToken.Single(x => x.UserId == phoneId).RefreshToken));
        Backdate(mailId, 10); // verifycode's 5-minute check applies only to apps listed before the check; the list starts empty
        Assert.Equal(200, Status(await Verify("verifycode", mailId, 9101, mailCode)));
        // The same code under another app finds no user.
        var unknown = await Verify("verifycode", mailId, 9102, mailCode);
        Assert.Equal((401, "Invalid UserId."), (Status(unknown), Message(unknown)));
    }

    [Theory]
    [InlineData("09263000899", "There is no account associated with this phone number \r \n \r \n No account associated with the phone number you entered.")]
    [InlineData("nobody@codes.test", "There is currently no account associated with this email \r \n \r \n No account associated with the email you entered.")]
    [InlineData("not-an-email", "Enter the correct email")]
    public async Task Forgotpassword_refuses_unknown_accounts_and_bad_addresses(string who, string message)
    {
        // Unknown phone numbers, unknown e-mails and malformed addresses each get their own
        // message.
        var r = await Forgot(who, 9101);
        Assert.Equal((401, message), (Status(r), Message(r)));
    }

    [Fact]
    public async Task Forgotpassword_gives_only_tester_accounts_the_fixed_code_and_sends_them_no_sms()
    {
        EnsureApps();
        // A buyer whose name marks it as a tester account.
        int id = await ActiveBuyer(9101, "09263000811", "NorberaTest Codes");
        int plainId = await ActiveBuyer(9104, "nocodes@codes.test", "No Code Settings");

        var r = await Forgot("09263000811", 9101);
        var plain = await Forgot("nocodes@codes.test", 9104);
        // Read before the resend, so the first code can be compared after the second is made.
        var plainCode = LastCode(plainId);
        var resent = await Resend(plainId, 9104, "nocodes@codes.test");

        Assert.Equal((200, 200, 200), (Status(r), Status(plain), Status(resent)));
        // The tester gets the fixed code 123456 and no SMS.
        Assert.Equal("123456", LastCode(id));
        Assert.Empty(await Sms("09263000811"));
        // App 9104 has no code settings, yet forgot and resend each store a code, two in all, and
        // neither is the fixed one.
        Assert.Equal(2, Codes(plainId).Count);
        Assert.DoesNotContain("123456", new[] { plainCode, LastCode(plainId) });
        Assert.Contains(plainCode, (await Mails("nocodes@codes.test")).First().GetProperty("Body").GetString());
    }

    [Fact]
    public async Task Forgotpasswordseller_mails_a_code_to_active_sellers_only()
    {
        EnsureApps();
        var (sellerId, _) = await ActiveSeller(9102, "fseller@codes.test");

        // The seller route takes the login as a query parameter and needs no app id.
        var r = await api.Post(A + "forgotpasswordseller?EmailorPhone=fseller@codes.test", null);

        Assert.Equal(200, Status(r));
        // The answer names the seller's app and carries its id under "appConfigId".
        Assert.Equal((9102, "Codes 9102", sellerId), (Body(r).GetProperty("appConfigId").GetInt32(), Body(r).GetProperty("applicaitonName").GetString(), UserId(r)));
        var code = LastCode(sellerId);
        // Two codes exist, one from registration and one from this request.
        Assert.Equal(2, Codes(sellerId).Count);
        Assert.Contains(await Mails("fseller@codes.test"), m => m.GetProperty("Body").GetString().Contains($"reset the password is {code}."));
        Assert.Equal(JsonValueKind.Null, Body(r).GetProperty("token").ValueKind);
        var verified = await Verify("verifycode", sellerId, 9102, code);
        Assert.Equal(Body(verified).GetProperty("token").GetProperty("refreshToken").GetString(), api.Db(ctx => ctx.UserToken.Single(x => x.UserId == sellerId).RefreshToken));
        var (phoneSellerId, _) = await ActiveSeller(9102, "09263000861");
        Assert.Equal(200, Status(await api.Post(A + "forgotpasswordseller?EmailorPhone=09263000861", null)));
        // A phone seller gets the code by SMS in the app's message format.
        Assert.Equal($"Codes 9102: your code is {LastCode(phoneSellerId)}. Help: 09263009102", Assert.Single(await Sms("09263000861")).GetProperty("Message").GetString());

        var unknown = await api.Post(A + "forgotpasswordseller?EmailorPhone=09263000899", null);
        // App 9102 allows 2 codes a day. The e-mail seller already has two, so a third is refused
        // with HTTP 200 and a body statusCode of 400.
        var limit = await api.Post(A + "forgotpasswordseller?EmailorPhone=fseller@codes.test", null);
        Assert.Equal(401, Status(unknown));
        Assert.Equal((200, 400, "exceed limit today"), (Status(limit), Body(limit).GetProperty("statusCode").GetInt32(), Message(limit)));
    }

    [Fact]
    public async Task Resendcode_sends_by_mail_or_sms_until_the_daily_limit_of_the_app()
    {
        EnsureApps();
        // App 9102 has no wait, so resend can follow registration at once.
        int mailId = UserId(await api.Post(A + "registration", Form(9102, "resend@codes.test", "Resend Mail")));
        int phoneId = UserId(await api.Post(A + "registration", Form(9102, "09263000901", "Resend Phone")));

        var byMail = await Resend(mailId, 9102, "resend@codes.test");
        var byPhone = await Resend(phoneId, 9102, "09263000901");

        Assert.Equal((200, "resend@codes.test"), (Status(byMail), Body(byMail).GetProperty("user").GetProperty("email").GetString()));
        Assert.Equal(200, Status(byPhone));
        // Registration stored one code and resend a second.
        Assert.Equal(2, Codes(mailId).Count);
        var mail = (await Mails("resend@codes.test")).Last();
        Assert.Equal(("Your verification code", true), (mail.GetProperty("Subject").GetString(), mail.GetProperty("Body").GetString().Contains(LastCode(mailId))));
        Assert.Equal($"Codes 9102: your code is {LastCode(phoneId)}. Help: 09263009102", Assert.Single(await Sms("09263000901")).GetProperty("Message").GetString());
        // Only the phone resend counts against the app's SMS total. The phone registration sent no
        // SMS.
        Assert.Equal(1, api.Db(ctx => ctx.DailySMSCount.Single(x => x.ApplicationConfigId == 9102).Count));
        Assert.Equal(200, Status(await Verify("verifyregister", phoneId, 9102, LastCode(phoneId))));

        // Two codes reach the limit of 2 per day, so a third is refused with 400.
        var limit = await Resend(phoneId, 9102, "09263000901");
        // A login that does not belong to the user id is refused with 401.
        var mismatch = await Resend(phoneId, 9102, "09263000902");
        Assert.Equal((400, "exceed limit today"), (Status(limit), Message(limit)));
        Assert.Equal((401, "Invalid User Id"), (Status(mismatch), Message(mismatch)));
        // Neither refusal stored a code.
        Assert.Equal(2, Codes(phoneId).Count);
    }

    [Fact]
    public async Task Resendcode_and_forgotpassword_tell_the_sellers_when_the_daily_sms_limit_is_used_up()
    {
        EnsureApps();
        var (sellerId, _) = await ActiveSeller(9103, "09263000951");
        int buyerId = UserId(await api.Post(A + "registration", Form(9103, "09263000952", "Limited Buyer")));
        int activeId = await ActiveBuyer(9103, "09263000953");
        // App 9103 allows 0 SMS a day, so every SMS attempt is refused with this message, which
        // names the app and its phone.
        const string notice = "The daily limit for SMS is ended.Please contact Codes 9103(09263009103).";

        var resend = await Resend(buyerId, 9103, "09263000952");
        var forgot = await Forgot("09263000953", 9103);

        Assert.Equal((400, notice), (Status(resend), Message(resend)));
        Assert.Equal((400, notice), (Status(forgot), Message(forgot)));
        // The buyer keeps only its registration code, and the active buyer has none.
        Assert.Single(Codes(buyerId));
        Assert.Empty(Codes(activeId));
        // Each refusal also pushes the notice to the app's sellers through the core.
        var notices = (await api.Kept("core")).EnumerateArray().Where(k => k.GetProperty("Kind").GetString() == "CreatePushNotificationToSellers")
            .Select(k => k.GetProperty("Request")).Where(q => q.GetProperty("UserId").GetInt32() is var u && (u == buyerId || u == activeId)).ToList();
        Assert.Equal(2, notices.Count);
        Assert.All(notices, q =>
        {
            Assert.Equal(notice, q.GetProperty("Description").GetString());
            // Each notice lists only the seller made here for app 9103.
            Assert.Equal(new[] { sellerId }, q.GetProperty("SellerIdList").EnumerateArray().Select(x => x.GetInt32()));
        });
    }

    [Fact]
    public async Task Passwordreset_sets_the_new_password_and_a_buyer_reset_by_a_seller_needs_a_seller_token()
    {
        EnsureApps();
        int buyerId = await ActiveBuyer(9101, "09263001001");
        int otherId = await ActiveBuyer(9101, "reset@codes.test");
        int sellerId = api.Db(ctx => ctx.User.Single(x => x.Email == "seller@shop1.local").Id);

        // A buyer resets its own password with its own token.
        var own = await api.Send(HttpMethod.Post, A + "passwordreset", new { EmailOrPhoneNo = "09263001001", ApplicationConfigId = 9101, Language = 1, Password = "pw-two" }, api.TokenFor(buyerId));
        Assert.Equal((200, "The password has been successfully reset."), (Status(own), Message(own)));
        Assert.Equal(Body(own).GetProperty("token").GetProperty("refreshToken").GetString(), api.Db(ctx => ctx.UserToken.Single(x => x.UserId == buyerId).RefreshToken));
        Assert.Equal((401, 200), (await Login(9101, "09263001001", "pw-one"), await Login(9101, "09263001001", "pw-two")));
        // The reset leaves PasswordReset false.
        Assert.False(StoredUser(buyerId).PasswordReset);

        var bySeller = new { EmailOrPhoneNo = "reset@codes.test", ApplicationConfigId = 9101, Language = 1, Password = "pw-three", isBuyerResetFromSeller = true };
        // A reset flagged as made by a seller is refused for a buyer's token, and the old password
        // still signs in.
        Assert.Equal(401, Status(await api.Send(HttpMethod.Post, A + "passwordreset", bySeller, api.TokenFor(buyerId))));
        Assert.Equal(200, await Login(9101, "reset@codes.test", "pw-one"));
        Assert.Equal(200, Status(await api.Send(HttpMethod.Post, A + "passwordreset", bySeller, api.TokenFor(sellerId))));
        Assert.Equal(200, await Login(9101, "reset@codes.test", "pw-three"));
        // After a seller's reset the user's PasswordReset flag is true.
        Assert.True(StoredUser(otherId).PasswordReset);

        // An unknown phone number and a malformed e-mail are each refused with their own message.
        var unknown = await api.Send(HttpMethod.Post, A + "passwordreset", new { EmailOrPhoneNo = "09263001099", ApplicationConfigId = 9101, Language = 1, Password = "x" }, api.TokenFor(buyerId));
        var bad = await api.Send(HttpMethod.Post, A + "passwordreset", new { EmailOrPhoneNo = "bad", ApplicationConfigId = 9101, Language = 1, Password = "x" }, api.TokenFor(buyerId));
        Assert.Equal((401, "There is no account associated with this phone number."), (Status(unknown), Message(unknown)));
        Assert.Equal((401, "Enter the correct email"), (Status(bad), Message(bad)));
    }

    [Fact]
    public async Task Changepassword_needs_the_old_password_and_the_new_one_signs_in()
    {
        EnsureApps();
        int id = await ActiveBuyer(9101, "change@codes.test");
        var token = api.TokenFor(id);

        var wrongOld = await api.Send(HttpMethod.Post, A + "changepassword", new { UserId = id, ApplicationConfigId = 9101, Language = 1, OldPassword = "nope", NewPassword = "pw-new" }, token);
        // Under another app the user is not found.
        var unknown = await api.Send(HttpMethod.Post, A + "changepassword", new { UserId = id, ApplicationConfigId = 9102, Language = 1, OldPassword = "pw-one", NewPassword = "pw-new" }, token);
        Assert.Equal((401, "Your old password is incorrect. Please check and re-enter."), (Status(wrongOld), Message(wrongOld)));
        Assert.Equal((401, "Invalid UserId."), (Status(unknown), Message(unknown)));
        Assert.Equal(200, await Login(9101, "change@codes.test", "pw-one"));

        var ok = await api.Send(HttpMethod.Post, A + "changepassword", new { UserId = id, ApplicationConfigId = 9101, Language = 1, OldPassword = "pw-one", NewPassword = "pw-new" }, token);
        Assert.Equal((200, "The password has been successfully changed"), (Status(ok), Message(ok)));
        Assert.Equal((401, 200), (await Login(9101, "change@codes.test", "pw-one"), await Login(9101, "change@codes.test", "pw-new")));
        // Changing the password leaves PasswordReset false.
        Assert.False(StoredUser(id).PasswordReset);
    }

    [Fact]
    public async Task TestSMS_sends_the_message_through_the_vmg_gateway()
    {
        // The token of a seeded admin user.
        string token = api.TokenFor(api.Db(ctx => ctx.User.Single(x => x.Email == "admin@shop1.local").Id));
        var r = await api.Get(A + "TestSMS?message=" + Uri.EscapeDataString("Hello from codes & co") + "&toPhoneNo=09263001101", token);
        // A number already in + form is sent as given, not rewritten.
        var international = await api.Get(A + "TestSMS?message=Hi&toPhoneNo=" + Uri.EscapeDataString("+959263001102"), token);
        var anonymous = await api.Get(A + "TestSMS?message=Hi&toPhoneNo=09263001103");

        Assert.Equal((200, 200, 401), (Status(r), Status(international), Status(anonymous)));
        // The answer body is the gateway's text, holding an error code of 0.
        Assert.Contains("<error_code>0</error_code>", Body(r).GetString());
        var sms = Assert.Single(await Sms("09263001101"));
        Assert.Equal(("VMG-Bulk", "AuthAPI", "Hello from codes & co"), (sms.GetProperty("Gateway").GetString(), sms.GetProperty("From").GetString(), sms.GetProperty("Message").GetString()));
        Assert.Contains((await api.Kept("sms")).EnumerateArray(), m => m.GetProperty("To").GetString() == "+959263001102");
        // The anonymous call sent no SMS.
        Assert.Empty(await Sms("09263001103"));
    }
}
