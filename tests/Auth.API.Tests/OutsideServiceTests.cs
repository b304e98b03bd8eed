/*
 * These tests check the project's services that talk to outside servers: image storage in S3,
 * mail, SMS, the logger, member points, delivery and the core backend. Some go through API routes.
 * Others resolve the service interface from the app's dependency injection container in a fresh
 * scope via `With`. Results are checked against what the outside servers report they received
 * (`api.Kept`), or by fetching stored image URLs (`Fetch`). One test temporarily changes the
 * static `AuthConst.LOGGER_SERVICE_PATH`, so it restores it in a finally block for the other tests
 * sharing the fixture.
 */
using System.Drawing;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Auth.API.Const;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.LoggerService;
using Auth.API.Dtos.MembershipDto;
using Auth.API.Interfaces.Services;
using Auth.API.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace Auth.API.Tests;

/// <summary>The project's services that call the outside servers, run against the stand-ins.</summary>
[Collection("api")]
public class OutsideServiceTests(ApiFixture api)
{
    /// <summary>A 40x20 red PNG.</summary>
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAACgAAAAUCAIAAABwJOjsAAAAJElEQVR4nGM4ISc3IIhh1OJRi0ctHrV41OJRi0ctHrV45FgMAFLhLK5mrmiuAAAAAElFTkSuQmCC";
    /// <summary>
    /// A fixed bearer header value, passed as the caller's token to services that forward it.
    /// </summary>
    private const string Bearer = "Bearer svc-caller-token";

    /// <summary>
    /// Each call gets its own DI scope, so scoped services start fresh. `use` is awaited inside the
    /// `using`, because the scope and its services are disposed when it ends.
    /// </summary>
    private async Task<TResult> With<TService, TResult>(Func<TService, Task<TResult>> use)
    {
        using var scope = api.Factory.Services.CreateScope();
        return await use(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>Status and, for a found image, its size as fetched from a stored URL.</summary>
    private async Task<(int Status, Size Size)> Fetch(string url)
    {
        // A failed fetch returns the status with an empty size. The delete test relies on this to
        // see a 404.
        var response = await api.Stubs.GetAsync(url);
        if (!response.IsSuccessStatusCode) return ((int)response.StatusCode, Size.Empty);
        // Reads the whole body and decodes the image from memory to get its pixel size.
        using var image = Image.FromStream(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        return (200, image.Size);
    }

    [Fact]
    public async Task UpdateUserByAdmin_stores_urls_of_an_image_the_s3_stand_in_serves_back()
    {
        SvcData.App(api, 9040);
        // Users created with type 1 and type 2 for app 9040; the admin's token authorises the
        // change to the seller.
        var admin = SvcData.User(api, 9040, "Svc Image Admin", "09261000040", type: 1);
        var seller = SvcData.User(api, 9040, "Svc Image Seller", "09261000041", "seller@svc.test", type: 2);

        var result = await api.Post("api/Auth/UpdateUserByAdmin",
            new { ApplicationConfigId = 9040, UserId = seller.Id, ImageContent = Png, Extension = "png" }, api.TokenFor(admin.Id));

        Assert.Equal(200, result.GetProperty("status").GetInt32());
        var image = api.Db(c => c.UserImage.Single(i => i.UserId == seller.Id));
        // The stored URL sits under the static image path plus the user-profile folder.
        Assert.StartsWith(AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_USER_PROFILE + "/", image.Url);
        // The small 40×20 source comes back as a 1080 square main image and a 220 square
        // thumbnail.
        Assert.Equal((200, new Size(1080, 1080)), await Fetch(image.Url));
        Assert.Equal((200, new Size(220, 220)), await Fetch(image.ThumbnailUrl));
    }

    [Fact]
    public async Task Forgot_password_sends_the_stored_code_by_mail_over_starttls_and_by_sms()
    {
        // The app is created with `sending: true`, which the mail and SMS steps below depend on.
        SvcData.App(api, 9041, sending: true);
        var byMail = SvcData.User(api, 9041, "Svc Mail Buyer", "09261000042", "mail.buyer@svc.test");
        var byPhone = SvcData.User(api, 9041, "Svc Sms Buyer", "09261000043", "sms.buyer@svc.test");
        // Reads the code that forgot-password stored, so the messages can be checked against it.
        string CodeOf(int userId) => api.Db(c => c.UserVerificationCode.Single(v => v.UserId == userId).Code);

        // The same route picks mail for an email address and SMS for a phone number.
        var mailResult = await api.Post("api/Auth/forgotpassword", new { ApplicationConfigId = 9041, EmailOrPhoneNo = byMail.Email, Language = 1 });
        var smsResult = await api.Post("api/Auth/forgotpassword", new { ApplicationConfigId = 9041, EmailOrPhoneNo = byPhone.PhoneNo, Language = 1 });

        Assert.Equal(200, mailResult.GetProperty("status").GetInt32());
        Assert.Equal(200, smsResult.GetProperty("status").GetInt32());
        var mail = Assert.Single((await api.Kept("mail")).EnumerateArray(), m => m.GetProperty("To")[0].GetString() == byMail.Email);
        Assert.Equal("Your password reset code", mail.GetProperty("Subject").GetString());
        // The body must carry the stored code, followed by a full stop.
        Assert.Contains($"is {CodeOf(byMail.Id)}.", mail.GetProperty("Body").GetString());
        var sms = Assert.Single(await SvcData.SmsTo(api, byPhone.PhoneNo));
        // The SMS text joins the app name, the code and a help number.
        Assert.Equal($"Svc App 9041: your code is {CodeOf(byPhone.Id)}. Help: 09261009041", sms.GetProperty("Message").GetString());
        // Only the SMS counts against the app's daily SMS total; the mail does not.
        Assert.Equal(1, SvcData.SmsCountToday(api, 9041));
    }

    [Fact]
    public async Task UploadToS3_stores_three_sizes_but_keeps_category_images_at_their_own_size()
    {
        // A random folder keeps this test's S3 keys apart from other uploads, so the key count
        // below is exact.
        var folder = "svc-" + Guid.NewGuid().ToString("N")[..8];
        var profile = await With<IAuthServices, ImgUrlResponse>(s => s.UploadToS3(Png, "png", folder, 1));
        var category = await With<IAuthServices, ImgUrlResponse>(s => s.UploadToS3(Png, "png", "category", 1));

        Assert.StartsWith(AuthConst.AWS_STATIC_IMG_PATH + folder + "/", profile.MiniPath);
        // A normal folder gets three sizes: 100, 220 and 1080 pixel squares.
        Assert.Equal((200, new Size(100, 100)), await Fetch(profile.MiniPath));
        Assert.Equal((200, new Size(220, 220)), await Fetch(profile.ThumbnailPath));
        Assert.Equal((200, new Size(1080, 1080)), await Fetch(profile.ImgPath));
        // The "category" folder keeps the source's own 40×20 size.
        Assert.Equal((200, new Size(40, 20)), await Fetch(category.ThumbnailPath));
        Assert.Equal((200, new Size(40, 20)), await Fetch(category.ImgPath));
        var keys = (await api.Kept("s3")).EnumerateArray().Select(o => o.GetProperty("Key").GetString()).ToList();
        // Exactly three objects were written under this test's folder.
        Assert.Equal(3, keys.Count(k => k.StartsWith(AuthConst.AWS_KEY_PATH + "/" + folder + "/")));
        // Content that is not valid base64 throws `FormatException` out of the service rather than
        // being turned into a response.
        await Assert.ThrowsAsync<FormatException>(() => With<IAuthServices, ImgUrlResponse>(s => s.UploadToS3("not base64!", "png", folder, 1)));
    }

    [Fact]
    public async Task DeleteFromS3_removes_the_image_and_thumbnail_and_swallows_errors()
    {
        var img = await With<IAuthServices, ImgUrlResponse>(s => s.UploadToS3(Png, "png", "svc-delete", 1));

        // Deletes only the main image and the thumbnail; the wrapper lambdas return 0 just to fit
        // `With`'s result type.
        await With<IAuthServices, int>(async s => { await s.DeleteFromS3(img.ImgPath, img.ThumbnailPath); return 0; });
        // Null paths do not throw.
        await With<IAuthServices, int>(async s => { await s.DeleteFromS3(null, null); return 0; });

        Assert.Equal(404, (await Fetch(img.ImgPath)).Status);
        Assert.Equal(404, (await Fetch(img.ThumbnailPath)).Status);
        // The mini image was not named in the delete, so it is still served.
        Assert.Equal(200, (await Fetch(img.MiniPath)).Status);
    }

    [Fact]
    public async Task SendEmailForReset_hands_the_mail_to_the_smtp_server_or_faults_on_a_bad_address()
    {
        // The service's return value for a mail handed over successfully is the string
        // "Successfully".
        var sent = await With<IAuthServices, string>(s => s.SendEmailForReset("926104", "reset@svc.test", "Svc subject", "Svc code 926104"));

        Assert.Equal("Successfully", sent);
        var mail = Assert.Single((await api.Kept("mail")).EnumerateArray(), m => m.GetProperty("To")[0].GetString() == "reset@svc.test");
        Assert.Equal(AuthConst.EMAIL_SENDER, mail.GetProperty("From").GetString());
        Assert.Equal("Svc subject", mail.GetProperty("Subject").GetString());
        // The mail server may add a trailing line break, so the body is trimmed before comparing.
        Assert.Equal("Svc code 926104", mail.GetProperty("Body").GetString().TrimEnd());
        // An address that cannot be parsed throws `FormatException` out of the service.
        await Assert.ThrowsAsync<FormatException>(() => With<IAuthServices, string>(s => s.SendEmailForReset("1", "not an address", "x", "x")));
    }

    [Fact]
    public async Task SendSMSMessage_sends_through_vmg_in_international_form_with_the_app_sender()
    {
        // App 9030 has its own short code and app 9031 has none, to show both sender cases.
        SvcData.App(api, 9030, shortCode: "SvcBrand");
        SvcData.App(api, 9031);
        var branded = SvcData.User(api, 9030, "Svc Vmg Branded", "09261000030");
        var plain = SvcData.User(api, 9031, "Svc Vmg Plain", "09261000031");

        // The service returns the gateway's JSON reply as text.
        var answer = await With<IAuthServices, string>(s => s.SendSMSMessage(branded.PhoneNo, "svc branded", branded.Id, 9030));
        await With<IAuthServices, string>(s => s.SendSMSMessage(plain.PhoneNo, "svc plain", plain.Id, 9031));

        var sms = Assert.Single(await SvcData.SmsTo(api, branded.PhoneNo));
        // The recorded SMS uses the app's own short code as sender.
        Assert.Equal(("VMG", "SvcBrand", "svc branded"), (sms.GetProperty("Gateway").GetString(), sms.GetProperty("From").GetString(), sms.GetProperty("Message").GetString()));
        // The number is sent in international form: "09261000030" loses its leading 0 and gets the
        // prefix 95, giving "959261000030".
        Assert.Equal("959261000030", JsonDocument.Parse(answer).RootElement.GetProperty("sendMessage").GetProperty("to").GetString());
        // With no app short code, the sender falls back to `AuthConst.MESSAGE_VMG_SHORT_CODE`.
        Assert.Equal(AuthConst.MESSAGE_VMG_SHORT_CODE, Assert.Single(await SvcData.SmsTo(api, plain.PhoneNo)).GetProperty("From").GetString());
        await Assert.ThrowsAsync<NullReferenceException>(() => With<IAuthServices, string>(s => s.SendSMSMessage("09261000039", "svc nobody", -1, 9031)));
    }

    [Fact]
    public async Task LoggerService_posts_error_and_info_entries_and_answers_404_when_the_call_fails()
    {
        // Throwing and catching gives the exception a stack trace, from which the logger takes the
        // file name and line number.
        Exception thrown;
        try { throw new InvalidOperationException("svc thrown", new Exception("svc inner")); }
        catch (Exception e) { thrown = e; }

        var error = await With<ILoggerService, ResponseStatus>(s => s.Error(new InfoRequest { ActionName = "svc-error" }, thrown));
        // `Info` is called on the concrete `LoggerService` type. Its exception is never thrown, so
        // it has no stack trace.
        var info = await With<ILoggerService, ResponseStatus>(s => ((LoggerService)s).Info(new InfoRequest { ActionName = "svc-info" }, new Exception("svc plain")));
        var path = AuthConst.LOGGER_SERVICE_PATH;
        ResponseStatus failed;
        try
        {
            // Points the logger at a path the server does not serve; the finally block restores
            // the shared static.
            AuthConst.LOGGER_SERVICE_PATH = path + "missing/";
            failed = await With<ILoggerService, ResponseStatus>(s => s.Error(new InfoRequest { ActionName = "svc-lost" }, new Exception("svc lost")));
        }
        finally { AuthConst.LOGGER_SERVICE_PATH = path; }

        // A failed logger call comes back as a 404 status rather than an exception.
        Assert.Equal((200, 200, 404), (error.StatusCode, info.StatusCode, failed.StatusCode));
        // Filters by the "svc-" prefix to ignore entries logged by other tests. The failed call
        // left no entry, so exactly two remain.
        var kept = (await api.Kept("logger")).EnumerateArray().Where(k => k.GetProperty("Entry").GetProperty("ActionName").GetString().StartsWith("svc-")).ToList();
        Assert.Equal(new[] { "Error", "Info" }, kept.Select(k => k.GetProperty("Level").GetString()));
        Assert.Equal(AuthConst.LOGGER_TOKEN, kept[0].GetProperty("Token").GetString());
        var entry = kept[0].GetProperty("Entry");
        Assert.Equal(("svc thrown", "svc inner"), (entry.GetProperty("Message").GetString(), entry.GetProperty("InnerMessage").GetString()));
        Assert.EndsWith(nameof(OutsideServiceTests) + ".cs", entry.GetProperty("FileName").GetString());
        Assert.True(entry.GetProperty("LineNumber").GetInt32() > 0);
        Assert.Equal(("", 0), (kept[1].GetProperty("Entry").GetProperty("FileName").GetString(), kept[1].GetProperty("Entry").GetProperty("LineNumber").GetInt32()));
    }

    [Fact]
    public async Task MemberPointServices_read_points_join_members_and_fall_back_when_the_call_fails()
    {
        // Seeds 1500 points for user 926120 in app 9020.
        await api.Stubs.PostAsJsonAsync("/memberpoint/_points", new { UserId = 926120, ApplicationConfigId = 9020, TotalPoint = 1500 });
        Task<GetMyOwnPointResponse> Points(int userId, string token) =>
            With<IMemberPointServices, GetMyOwnPointResponse>(s => s.GetMyOwnPoint(new GetMyOwnPointRequest { UserId = userId }, token, 9020));
        Task<ResponseStatus> Join(string token) => With<IMemberPointServices, ResponseStatus>(s => s.SetConfigLevelToNewMember(926121, token, 9020));

        // 1500 points map to the level "Gold".
        var member = await Points(926120, Bearer);
        Assert.Equal((1500, "Gold"), (member.TotalPoint, member.LevelName));
        var notMember = await Points(926122, Bearer);
        // An empty token is refused, and like an unknown user it falls back to a response with the
        // asked user Id and zero points.
        var refused = await Points(926120, "Bearer ");
        Assert.Equal((926122, 0, 926120, 0), (notMember.UserId, notMember.TotalPoint, refused.UserId, refused.TotalPoint));
        // The tuple is evaluated left to right: no token gives 404, the first join gives 200, and
        // joining the same user again gives 409.
        Assert.Equal((404, 200, 409), ((await Join("")).StatusCode, (await Join("svc-token")).StatusCode, (await Join("svc-token")).StatusCode));
        Assert.Contains((await api.Kept("memberpoint")).EnumerateArray(), k => k.GetProperty("UserId").GetInt32() == 926121 && k.GetProperty("Added").GetBoolean());
        // Unit type 3 is named "Stars"; an unknown Id gives null.
        Assert.Equal("Stars", (await With<IMemberPointServices, GetUnitTypeByIdResponse>(s => s.GetUnitTypeById(3))).UnitTypeName);
        Assert.Null(await With<IMemberPointServices, GetUnitTypeByIdResponse>(s => s.GetUnitTypeById(9020)));
    }

    [Fact]
    public async Task DeliveryServices_name_cities_and_townships_and_give_empty_or_false_when_unknown()
    {
        // City 260 and township 28 resolve to names.
        Assert.Equal(("Yangon", "Bahan"), (await With<IDeliveryServices, string>(s => s.GetCityName(Bearer, 260)), await With<IDeliveryServices, string>(s => s.GetTownshipName(Bearer, 28))));
        // An unknown Id gives an empty string, even with a null token.
        Assert.Equal(("", ""), (await With<IDeliveryServices, string>(s => s.GetCityName(Bearer, 999)), await With<IDeliveryServices, string>(s => s.GetTownshipName(null, 999))));
        Assert.True(await With<IDeliveryServices, bool>(s => s.IsCityMatchTownship(260, 28, Bearer)));
        // Township 28 belongs to city 260 but not to city 104.
        Assert.False(await With<IDeliveryServices, bool>(s => s.IsCityMatchTownship(104, 28, Bearer)));
    }

    [Fact]
    public async Task OtherApplicationServices_keep_and_read_last_activity_through_the_core_backend()
    {
        Task<ResponseStatus> Log(int userId) => With<IOtherApplicationServices, ResponseStatus>(s => s.AddOnlineActivitylog(new AddOnlineActivitylogRequest { UserId = userId }, Bearer));
        // One second earlier, so the timestamp check below tolerates clock resolution.
        var before = DateTime.Now.AddSeconds(-1);

        Assert.Equal((200, 200), ((await Log(926130)).StatusCode, (await Log(926131)).StatusCode));
        // User Id 0 gives a null response.
        Assert.Null(await Log(0));
        // App 1 returns the last activity as a date string inside the test's run time.
        Assert.InRange(DateTime.Parse(await With<IOtherApplicationServices, string>(s => s.GetLastActiveByUserId(926130, Bearer, 1))), before, DateTime.Now);
        // App 9049 gives an empty string.
        Assert.Equal("", await With<IOtherApplicationServices, string>(s => s.GetLastActiveByUserId(926130, Bearer, 9049)));
        var ordered = await With<IOtherApplicationServices, List<OrderUserByLastActiveUser>>(s => s.OrderUserByLastActive(new OrderUserByLastActiveRequest
            { Users = new List<OrderUserByLastActiveUser> { new() { UserId = 926132 }, new() { UserId = 926130 }, new() { UserId = 926131 } } }, Bearer, 1));
        // Sorted with the most recently active user first; user 926132, who was never logged, goes
        // last with a null date.
        Assert.Equal(new[] { 926131, 926130, 926132 }, ordered.Select(u => u.UserId));
        Assert.Null(ordered[2].LastActiveDate);
    }

    [Fact]
    public async Task OtherApplicationServices_ask_the_app_core_backend_for_role_permissions()
    {
        // A JWT whose `PrimarySid` claim carries 9043, the role the settings below are granted to.
        var token = "Bearer " + SvcData.Jwt(null, null, DateTime.UtcNow.AddHours(1), new Claim(ClaimTypes.PrimarySid, "9043"));
        // Grants View and denies Delete for role 9043 by posting directly to the core backend's
        // path.
        var grant = new HttpRequestMessage(HttpMethod.Post, "/core/api/RoleAuthentication/UpdateRoleAuthentication/") { Headers = { { "Authorization", token } } };
        grant.Content = JsonContent.Create(new
        {
            RoleId = 9043,
            AuthSettingList = new[] { new { ModuleName = "SvcModule", ActionName = "View", IsAllowed = true }, new { ModuleName = "SvcModule", ActionName = "Delete", IsAllowed = false } }
        });
        Assert.True((await api.Stubs.SendAsync(grant)).IsSuccessStatusCode);
        Task<bool> Allowed(string action, int app) => With<IOtherApplicationServices, bool>(s => s.IsAuthorizedUser("SvcModule", action, token, app));
        Task<ResponseStatus> Update(int? roleId, int app) => With<IOtherApplicationServices, ResponseStatus>(s => s.UpdateRoleAuthentication(new RoleAuthenticationRequest { RoleId = roleId }, token, app));

        // View is allowed and Delete is not, and app 9049 answers false.
        Assert.Equal((true, false, false), (await Allowed("View", 1), await Allowed("Delete", 1), await Allowed("View", 9049)));
        // App 3 returns two settings and app 9049 returns null.
        Assert.Equal(2, (await With<IOtherApplicationServices, List<AuthSetting>>(s => s.GetAuthSettingListByRoleId(token, 3))).Count);
        Assert.Null(await With<IOtherApplicationServices, List<AuthSetting>>(s => s.GetAuthSettingListByRoleId(token, 9049)));
        // An update for app 9049 or without a role Id gives null, and View is still allowed
        // afterwards, so neither changed anything.
        Assert.Null(await Update(9043, 9049));
        Assert.Null(await Update(null, 1));
        Assert.True(await Allowed("View", 1));
        // A successful update carries no settings, after which View reads false.
        Assert.Equal(200, (await Update(9043, 1)).StatusCode);
        Assert.False(await Allowed("View", 1));
    }

    [Fact]
    public async Task OtherApplicationServices_push_to_sellers_and_read_footer_payment_methods()
    {
        Task<ResponseStatus> Push(List<int> sellers, int app) => With<IOtherApplicationServices, ResponseStatus>(s => s.CreatePushNotificationToSellers(
            new CreatePushNotificationListRequest { UserId = 926140, Description = "svc push", SellerIdList = sellers, Link = "" }, app));

        // Pushing to two sellers in app 1 succeeds.
        Assert.Equal(200, (await Push(new List<int> { 926141, 926142 }, 1)).StatusCode);
        // App 9049 answers 400 with the message "not success"; the push is called twice, once per
        // field read.
        Assert.Equal((400, "not success"), ((await Push(new List<int>(), 9049)).StatusCode, (await Push(new List<int>(), 9049)).Message));
        // A null seller list gives a null response.
        Assert.Null(await Push(null, 1));
        // Exactly one push from user 926140 was recorded by the core backend, and it holds both
        // seller Ids.
        var kept = Assert.Single((await api.Kept("core")).EnumerateArray(), k => k.GetProperty("Kind").GetString() == "CreatePushNotificationToSellers"
                                                                                 && k.GetProperty("Request").GetProperty("UserId").GetInt32() == 926140);
        Assert.Equal(2, kept.GetProperty("Request").GetProperty("SellerIdList").GetArrayLength());
        var footer = await With<IOtherApplicationServices, GetpaymentMethodsForFooterResponse>(s => s.GetPaymentMethodsForFooter(new ApplicationRequest { ApplicationConfigId = 3 }));
        // App 3 has one payment method with one image URL; app 9049 has none.
        Assert.Equal((1, 1), (footer.paymentCount, footer.paymentImgUrl.Count));
        Assert.Equal(0, (await With<IOtherApplicationServices, GetpaymentMethodsForFooterResponse>(s => s.GetPaymentMethodsForFooter(new ApplicationRequest { ApplicationConfigId = 9049 }))).paymentCount);
    }
}
