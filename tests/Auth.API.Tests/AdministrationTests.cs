using System.Net.Http.Headers;
using System.Text.Json;
using Auth.API.Models;
using Auth.Models;

namespace Auth.API.Tests;

/// <summary>Issue 9: administration jobs. Own data: phones 09266xxxxxx, e-mails *@admin.test, apps 9201-9299.</summary>
[Collection("api")]
public class AdministrationTests(ApiFixture api)
{
    private const string Png1x1 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

    private static int Status(JsonElement r) => r.GetProperty("status").GetInt32();
    private static JsonElement Body(JsonElement r) => r.GetProperty("body");
    private static string Str(JsonElement e, string name) => e.GetProperty(name).GetString();
    private static int Code(JsonElement r) => Body(r).GetProperty("statusCode").GetInt32();

    private int UserId(string email) => api.Db(c => c.User.Single(u => u.Email == email).Id);
    private string Admin => api.TokenFor(UserId("admin@shop1.local"));
    private string Seller => api.TokenFor(UserId("seller@shop1.local"));
    private string Buyer => api.TokenFor(UserId("buyer@shop1.local"));

    /// <summary>An application of this test class's own, pointing at the core stand-in; optionally with a settings row.</summary>
    private void App(int id, bool withSetting = false) => api.Db(c =>
    {
        c.ApplicationConfig.Add(new ApplicationConfig { Id = id, Name = "Admin App " + id, Description = "app " + id, ApiUrl = "http://127.0.0.1:5100/core/", DailySMSLimitCount = 10, ProjectVersion = 1 });
        if (withSetting)
            c.ApplicationSetting.Add(new ApplicationSetting { ApplicationCofigId = id, WebsiteUrl = "http://shop" + id, SellerAndroidVersion = "1.0", PointTypeId = 1 });
        return c.SaveChanges();
    });

    private Task<JsonElement> CreateUser(string emailOrPhone, int app, string token, int customizeRoleId = 0, string image = null) =>
        api.Post("api/Auth/CreateUserByAdmin", new { ApplicationConfigId = app, EmailOrPhoneNo = emailOrPhone, Name = "Staff " + emailOrPhone, Password = "secret1", RoldId = 1, CustomizeRoleId = customizeRoleId, ImageContent = image, Extension = "jpg" }, token);

    /// <summary>Width and height from a JPEG's start-of-frame segment.</summary>
    private static (int, int) JpegSize(byte[] b)
    {
        for (int i = 2; i + 8 < b.Length; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            if (b[i + 1] is 0xC0 or 0xC1 or 0xC2) return (b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
        return (0, 0);
    }

    private Task<JsonElement> Grant(int roleId, params (string Module, string Action)[] grants) =>
        api.Post("http://127.0.0.1:5100/core/api/RoleAuthentication/UpdateRoleAuthentication/",
            new { RoleId = roleId, Settings = grants.Select(g => new { ModuleName = g.Module, ActionName = g.Action, IsAllowed = true }) }, "set-up");

    [Fact]
    public async Task Terms_and_conditions_are_created_listed_read_updated_and_deleted()
    {
        App(9201);
        int admin = UserId("admin@shop1.local");
        Assert.Equal("Successfully Added.", Str(Body(await api.Post("api/Auth/CreateTermsAndConditions", new { ApplicationConfigid = 9201, Title = "Returns", Description = "Within 7 days" }, Admin)), "message"));
        await api.Post("api/Auth/CreateTermsAndConditions", new { ApplicationConfigid = 9201, Title = "Delivery", Description = "Two days" }, Admin);

        var list = Body(await api.Get("api/Auth/GetTermsAndConditions?ApplicationConfigId=9201")).EnumerateArray().ToList();
        Assert.Equal(new[] { "Returns", "Delivery" }, list.Select(t => Str(t, "title")));
        Assert.All(list, t => Assert.Equal(admin, t.GetProperty("createdBy").GetInt32()));
        int returns = list[0].GetProperty("id").GetInt32(), delivery = list[1].GetProperty("id").GetInt32();
        Assert.Equal("Two days", Str(Body(await api.Get($"api/Auth/GetTermsAndConditionsDetail?Id={delivery}&ApplicationConfigId=9201")), "description"));

        var updated = await api.Post("api/Auth/UpdateTermsAndConditions", new { Id = returns, ApplicationConfigId = 9201, Title = "Refunds", Description = "Within 14 days" }, Admin);
        Assert.Equal("Successfully Updated.", Str(Body(updated), "message"));
        var row = api.Db(c => c.Terms.Single(t => t.Id == returns));
        Assert.Equal(("Refunds", "Within 14 days", admin), (row.Title, row.Description, row.UpdatedBy));

        Assert.Equal("Successfully Deleted.", Str(Body(await api.Post($"api/Auth/DeleteTermsAndConditions?Id={delivery}&ApplicationConfigId=9201", null, Admin)), "message"));
        Assert.Equal(new[] { "Refunds" }, api.Db(c => c.Terms.Where(t => t.AppConfigId == 9201).Select(t => t.Title).ToList()));
    }

    [Fact]
    public async Task Terms_refuse_callers_without_a_token_and_rows_of_another_app()
    {
        App(9202);
        var id = api.Db(c => { var t = new Terms { AppConfigId = 9202, Title = "Kept", Description = "d", CreatedBy = 1, CreatedDate = DateTime.Now }; c.Terms.Add(t); c.SaveChanges(); return t.Id; });

        Assert.Equal(401, Status(await api.Post("api/Auth/CreateTermsAndConditions", new { ApplicationConfigid = 9202, Title = "x", Description = "y" })));
        Assert.Equal(204, Status(await api.Get($"api/Auth/GetTermsAndConditionsDetail?Id={id}&ApplicationConfigId=9201")));
        Assert.Equal(500, Status(await api.Post("api/Auth/UpdateTermsAndConditions", new { Id = id, ApplicationConfigId = 9201, Title = "x", Description = "y" }, Admin)));
        Assert.Equal(500, Status(await api.Post($"api/Auth/DeleteTermsAndConditions?Id={id}&ApplicationConfigId=9201", null, Admin)));
        Assert.Equal("Kept", api.Db(c => c.Terms.Single(t => t.Id == id).Title));
    }

    [Fact]
    public async Task Admin_creates_sellers_by_phone_and_email_and_updates_them()
    {
        App(9203);
        int admin = UserId("admin@shop1.local");
        var byPhone = await CreateUser("09266000001", 9203, Admin, customizeRoleId: 3);
        Assert.Equal(200, Status(byPhone));
        Assert.Equal(("09266000001", "secret1"), (Str(Body(byPhone).GetProperty("user"), "phoneNo"), Str(Body(byPhone).GetProperty("user"), "password")));
        var byEmail = await CreateUser("clerk@admin.test", 9203, Admin);
        Assert.Equal("clerk@admin.test", Str(Body(byEmail).GetProperty("user"), "email"));

        var users = api.Db(c => c.User.Where(u => u.ApplicationConfigId == 9203).OrderBy(u => u.Id).ToList());
        Assert.Equal(new[] { ("09266000001", "phone", (int?)3), ((string)null, "email", null) }, users.Select(u => (u.PhoneNo, u.LoginMethod, u.CustomizeRoleId)));
        Assert.All(users, u => Assert.Equal((2, 1, admin, true), (u.UserTypeId, u.RoleId.Value, u.CreatedBy, u.IsActive)));
        Assert.True(api.Db(c => c.UserVerificationCode.Count(v => v.UserId == users[0].Id || v.UserId == users[1].Id)) == 2);

        var login = await api.Post("api/Auth/sellerLogin", new { EmailOrPhoneNo = "09266000001", Password = "secret1", ApplicationConfigId = 9203 });
        Assert.Equal(users[0].Id, Body(login).GetProperty("user").GetProperty("id").GetInt32());

        var update = await api.Post("api/Auth/UpdateUserByAdmin", new { UserId = users[0].Id, ApplicationConfigId = 9203, Name = "Chief Clerk", RoleId = 2, CustomizeRoleId = 0, NewPassword = "secret2" }, Admin);
        Assert.Equal(200, Code(update));
        var changed = api.Db(c => c.User.Single(u => u.Id == users[0].Id));
        Assert.Equal(("Chief Clerk", 2, 3, admin), (changed.Name, changed.RoleId.Value, changed.CustomizeRoleId.Value, changed.UpdatedBy.Value));
        Assert.Equal(200, Status(await api.Post("api/Auth/sellerLogin", new { EmailOrPhoneNo = "09266000001", Password = "secret2", ApplicationConfigId = 9203 })));
    }

    [Fact]
    public async Task Create_and_update_by_admin_refuse_bad_names_taken_accounts_and_unknown_users()
    {
        App(9204);
        await CreateUser("09266000011", 9204, Admin);
        foreach (var bad in new[] { "0911", "not-an-email", "09266000011" })
        {
            var r = await CreateUser(bad, 9204, Admin);
            Assert.Equal((401, 401), (Status(r), Code(r)));
        }
        Assert.Equal(1, api.Db(c => c.User.Count(u => u.ApplicationConfigId == 9204)));
        var buyer = UserId("buyer@shop1.local");
        var r2 = await api.Post("api/Auth/UpdateUserByAdmin", new { UserId = buyer, ApplicationConfigId = 1, Name = "Renamed" }, Admin);
        Assert.Equal(("Invalid email or phone no.", 401), (Str(Body(r2), "message"), Status(r2)));
        Assert.Equal(401, Status(await CreateUser("09266000012", 9204, null)));
    }

    [Fact]
    public async Task Apps_15_and_3_let_an_admin_create_and_update_users_only_when_the_core_allows_the_role()
    {
        App(9205);
        var role = Body(await api.Post("api/Auth/CreateRole", new { ApplicationConfigId = 9205, Name = "Hiring" }, Admin));
        int roleId = api.Db(c => c.CustomizeRole.Single(r => r.ApplicationConfigId == 9205).Id);
        await CreateUser("09266000021", 9205, Admin, roleId);
        var hirer = api.TokenFor(api.Db(c => c.User.Single(u => u.PhoneNo == "09266000021").Id));

        await Grant(roleId, ("UserAccount", "View"));
        Assert.Equal(401, Status(await CreateUser("09266000022", 3, hirer)));
        Assert.Equal(401, Status(await api.Post("api/Auth/UpdateUserByAdmin", new { UserId = 1, ApplicationConfigId = 3, Name = "x" }, hirer)));
        Assert.False(api.Db(c => c.User.Any(u => u.PhoneNo == "09266000022")));

        await Grant(roleId, ("UserAccount", "Create/Edit"));
        Assert.Equal(200, Status(await CreateUser("09266000022", 3, hirer)));
        var created = api.Db(c => c.User.Single(u => u.PhoneNo == "09266000022"));
        Assert.Equal(3, created.ApplicationConfigId);
        Assert.Equal(200, Code(await api.Post("api/Auth/UpdateUserByAdmin", new { UserId = created.Id, ApplicationConfigId = 3, Name = "Hired Three" }, hirer)));
        Assert.Equal("Hired Three", api.Db(c => c.User.Single(u => u.Id == created.Id).Name));
    }

    [Fact]
    public async Task Roles_are_created_renamed_listed_counted_described_and_deleted()
    {
        App(9206);
        Assert.Equal(200, Code(await api.Post("api/Auth/CreateRole", new { ApplicationConfigId = 9206, Name = "Packer" }, Admin)));
        Assert.Equal(200, Code(await api.Post("api/Auth/CreateRole", new { ApplicationConfigId = 9206, Name = "Cashier" }, Admin)));
        var roles = Body(await api.Get("api/Auth/GetRole?applicationConfigId=9206", Admin)).EnumerateArray().ToList();
        Assert.Equal(new[] { "Cashier", "Packer" }, roles.Select(r => Str(r, "name")));
        int cashier = roles[0].GetProperty("id").GetInt32(), packer = roles[1].GetProperty("id").GetInt32();

        Assert.Equal(200, Code(await api.Post("api/Auth/UpdateRole", new { Id = packer, ApplicationConfigId = 9206, Name = "Driver" }, Admin)));
        Assert.Equal("Driver", api.Db(c => c.CustomizeRole.Single(r => r.Id == packer).Name));

        await CreateUser("09266000031", 9206, Admin, cashier);
        await CreateUser("cash2@admin.test", 9206, Admin);
        int cash2 = api.Db(c => c.User.Single(u => u.Email == "cash2@admin.test").Id);
        await api.Post("api/Auth/UpdateUserByAdmin", new { UserId = cash2, ApplicationConfigId = 9206, CustomizeRoleId = cashier }, Admin);

        var counts = Body(await api.Get("api/Auth/GetRoleWithUserCount?applicationConfigId=9206", Admin));
        Assert.Equal(2, counts.GetProperty("totalUserCount").GetInt32());
        var byName = counts.GetProperty("roleList").EnumerateArray().ToDictionary(r => Str(r, "name"));
        Assert.Equal((2, 0), (byName["Cashier"].GetProperty("userCount").GetInt32(), byName["Driver"].GetProperty("userCount").GetInt32()));
        Assert.Contains(byName["Cashier"].GetProperty("userInfoList").EnumerateArray(), u => Str(u, "email") == "cash2@admin.test");

        var cashierToken = api.TokenFor(cash2);
        await Grant(cashier, ("Order", "View"), ("Order", "Refund"));
        var info = Body(await api.Get($"api/Auth/GetRoleInfoByRoleId?ApplicationConfigId=9206&RoleId={cashier}", cashierToken));
        Assert.Equal(("Cashier", 2), (Str(info, "name"), info.GetProperty("userCount").GetInt32()));
        var settings = info.GetProperty("authenticationSettingList").EnumerateArray().ToList();
        Assert.Equal(new[] { "View", "Refund" }, settings.Select(s => Str(s, "actionName")));
        Assert.All(settings, s => Assert.Equal((cashier, "Order", true), (s.GetProperty("roleId").GetInt32(), Str(s, "moduleName"), s.GetProperty("isAllowed").GetBoolean())));

        Assert.Equal(200, Code(await api.Post("api/Auth/DeleteRole", new { ApplicationConfigId = 9206, RoleId = cashier }, Admin)));
        Assert.True(api.Db(c => c.CustomizeRole.Single(r => r.Id == cashier).IsDeleted));
        Assert.False(api.Db(c => c.User.Any(u => u.ApplicationConfigId == 9206 && u.CustomizeRoleId == cashier)));
        var request = new HttpRequestMessage(HttpMethod.Get, "/core/api/RoleAuthentication/GetAuthSettingListByRoleId");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", cashierToken);
        Assert.Equal("[]", await (await api.Stubs.SendAsync(request)).Content.ReadAsStringAsync());
        Assert.Equal(new[] { "Driver" }, Body(await api.Get("api/Auth/GetRole?applicationConfigId=9206", Admin)).EnumerateArray().Select(r => Str(r, "name")));
    }

    [Fact]
    public async Task Roles_refuse_duplicate_names_and_describe_missing_roles_as_empty()
    {
        App(9207);
        await api.Post("api/Auth/CreateRole", new { ApplicationConfigId = 9207, Name = "Keeper" }, Admin);
        await api.Post("api/Auth/CreateRole", new { ApplicationConfigId = 9207, Name = "Guard" }, Admin);
        int guard = api.Db(c => c.CustomizeRole.Single(r => r.ApplicationConfigId == 9207 && r.Name == "Guard").Id);
        Assert.Equal(400, Code(await api.Post("api/Auth/CreateRole", new { ApplicationConfigId = 9207, Name = " keeper " }, Admin)));
        Assert.Equal(400, Code(await api.Post("api/Auth/UpdateRole", new { Id = guard, ApplicationConfigId = 9207, Name = "KEEPER" }, Admin)));
        Assert.Equal(200, Code(await api.Post("api/Auth/UpdateRole", new { Id = guard, ApplicationConfigId = 9207, Name = "Guard" }, Admin)));
        Assert.Equal(2, api.Db(c => c.CustomizeRole.Count(r => r.ApplicationConfigId == 9207)));

        var missing = Body(await api.Get($"api/Auth/GetRoleInfoByRoleId?ApplicationConfigId=9206&RoleId={guard}", Admin));
        Assert.Equal((0, JsonValueKind.Null), (missing.GetProperty("id").GetInt32(), missing.GetProperty("authenticationSettingList").ValueKind));
        Assert.Equal(JsonValueKind.Null, Body(await api.Get("api/Auth/GetRoleWithUserCount?applicationConfigId=9298", Admin)).GetProperty("roleList").ValueKind);
        Assert.Equal(401, Status(await api.Get("api/Auth/GetRole?applicationConfigId=9207")));
    }

    [Theory]
    [InlineData("MemberPoint", "IsMemberpoint")]
    [InlineData("WishListCount", "IsWishListAndSoldCount")]
    [InlineData("SoldCount", "IsWishListAndSoldCount")]
    public async Task Member_point_wish_list_and_sold_count_settings_are_set_and_read(string setting, string flag)
    {
        int app = setting switch { "MemberPoint" => 9208, "WishListCount" => 9209, _ => 9210 };
        App(app, withSetting: true);
        foreach (var on in new[] { true, false, true })
        {
            Assert.Equal(200, Code(await api.Post($"api/Auth/Set{setting}Setting?applicationConfigId={app}&{flag}={on}", null, Admin)));
            var got = Body(await api.Get($"api/Auth/Get{setting}Setting?applicationConfigId={app}", Admin));
            Assert.Equal(("Admin App " + app, on), (Str(got, "applicationName"), got.GetProperty("isbool").GetBoolean()));
        }
        var (config, stored) = api.Db(c => (c.ApplicationConfig.Single(a => a.Id == app), c.ApplicationSetting.Single(s => s.ApplicationCofigId == app)));
        Assert.True(setting switch { "MemberPoint" => config.IsMemberpoint && stored.IsMemberpoint, "WishListCount" => config.IsWishList, _ => config.IsSoldCount });

        Assert.Equal(400, Code(await api.Post($"api/Auth/Set{setting}Setting?applicationConfigId=9299&{flag}=true", null, Admin)));
        var none = Body(await api.Get($"api/Auth/Get{setting}Setting?applicationConfigId=9299", Admin));
        Assert.Equal((JsonValueKind.Null, false), (none.GetProperty("applicationName").ValueKind, none.GetProperty("isbool").GetBoolean()));
    }

    [Fact]
    public async Task Application_settings_are_created_read_listed_and_updated()
    {
        App(9211);
        var create = new { ApplicationConfigid = 9211, ApkLink = "http://apk/9211", AppVersion = "3.0", IOSVersion = "3.1", CategoryLevel = 2, Delivery = "express", Phase2 = true, IsMemberpoint = true, IsShowSoldListCount = true, IsShowWishListCount = false, PointTypeId = 2, TotalAmtForFreeDeliFee = "30000" };
        Assert.Equal(200, Code(await api.Post("api/Auth/CreateApplicationSetting", create, Admin)));
        Assert.Equal(400, Code(await api.Post("api/Auth/CreateApplicationSetting", create, Admin)));
        var config = api.Db(c => c.ApplicationConfig.Single(a => a.Id == 9211));
        Assert.Equal((true, true, false, 2), (config.IsMemberpoint, config.IsSoldCount, config.IsWishList, config.ProjectVersion.Value));

        var got = Body(await api.Get("api/Auth/GetApplicationSetting?applicationConfigId=9211"));
        Assert.Equal(("Admin App 9211", "3.0", "express", "Points"), (Str(got, "applicationConfigName"), Str(got, "androidVersion"), Str(got, "delivery"), Str(got, "pointType")));
        Assert.Equal(0, got.GetProperty("paymentMethod").GetProperty("paymentCount").GetInt32());
        Assert.Contains(Body(await api.Get("api/Auth/GetApplicationSettingList", Admin)).EnumerateArray(), s => s.GetProperty("applicationCofigId").GetInt32() == 9211 && Str(s, "pointType") == "Coins");

        var update = new { ApplicationCofigId = 9211, AppVersion = "3.2", Phase2 = false, IsMemberpoint = false, IsShowWishListCount = true, PointTypeId = 1, WebsiteUrl = "http://shop9211.admin.test", SellerAndroidVersion = "5.4" };
        Assert.Equal(200, Code(await api.Post("api/Auth/UpdateApplicationSetting", update, Admin)));
        var stored = api.Db(c => c.ApplicationSetting.Single(s => s.ApplicationCofigId == 9211));
        Assert.Equal(("3.2", "5.4", false), (stored.AppVersion, stored.SellerAndroidVersion, stored.Phase2));
        config = api.Db(c => c.ApplicationConfig.Single(a => a.Id == 9211));
        Assert.Equal((false, false, true, 1), (config.IsMemberpoint, config.IsSoldCount, config.IsWishList, config.ProjectVersion.Value));
        Assert.Equal("http://shop9211.admin.test", Str(Body(await api.Get("api/Auth/GetWebsiteUrl?applicationConfigId=9211")), "websiteUrl"));
        var android = Body(await api.Get("api/Auth/GetSellerAndroidVersion?applicationConfigId=9211"));
        Assert.Equal(("5.4", "http://127.0.0.1:5100/_public/img/apk/seller.apk"), (Str(android, "sellerAndroidVersion"), Str(android, "sellerAndroidLink")));
        Assert.Equal(404, Code(await api.Post("api/Auth/UpdateApplicationSetting", new { ApplicationCofigId = 9299 }, Admin)));
    }

    [Fact]
    public async Task Application_setting_of_app_3_carries_its_unit_type_payment_methods_and_a_download_qr_code()
    {
        var got = Body(await api.Get("api/Auth/GetApplicationSetting?applicationConfigId=3"));
        Assert.Equal(("Shop Three", "Stars"), (Str(got, "applicationConfigName"), Str(got, "pointType")));
        var payment = got.GetProperty("paymentMethod");
        Assert.Equal(1, payment.GetProperty("paymentCount").GetInt32());
        Assert.Equal("http://127.0.0.1:5100/_public/payment/cod.png", payment.GetProperty("paymentImgUrl")[0].GetString());
        var qr = Convert.FromBase64String(Str(got, "downLoadQRCode").Split(',')[1]);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, qr.Take(2));
        Assert.Equal(500, Status(await api.Get("api/Auth/GetApplicationSetting?applicationConfigId=9299")));
    }

    [Fact]
    public async Task Seller_app_upload_stores_the_apk_on_s3_and_becomes_the_current_version()
    {
        var apk = "PK\u0003\u0004 seller app 2.1 beta"u8.ToArray();
        var form = new MultipartFormDataContent { { new StringContent("2.1 beta"), "CurrentVersion" }, { new StringContent("true"), "IsForceUpdate" }, { new StringContent("Faster checkout"), "Description" } };
        form.Add(new ByteArrayContent(apk), "File", "seller.apk");
        Assert.Equal(200, Code(await api.Send(HttpMethod.Post, "api/Auth/UploadSellerApp", form, Admin)));

        Assert.Contains((await api.Kept("s3")).EnumerateArray(), o => Str(o, "Bucket") == "sample-media-store" && Str(o, "Key") == "img/apk/seller_2.1_beta.apk" && o.GetProperty("Size").GetInt32() == apk.Length);
        var current = Body(await api.Get("api/Auth/GetSellerAppVersion"));
        Assert.Equal(("2.1 beta", "Faster checkout", true), (Str(current, "currentVersion"), Str(current, "description"), current.GetProperty("isForceUpdate").GetBoolean()));
        Assert.Equal(apk, await api.Stubs.GetByteArrayAsync(Str(current, "appUrl")));

        var noFile = new MultipartFormDataContent { { new StringContent("2.2"), "CurrentVersion" } };
        Assert.Equal(400, Code(await api.Send(HttpMethod.Post, "api/Auth/UploadSellerApp", noFile, Admin)));
        Assert.Equal(1, api.Db(c => c.AppVersion.Count(v => v.AppType == "Seller")));
        Assert.Equal(401, Status(await api.Send(HttpMethod.Post, "api/Auth/UploadSellerApp", new MultipartFormDataContent { { new StringContent("9"), "CurrentVersion" } })));
    }

    [Fact]
    public async Task Application_config_is_read_listed_named_and_updated()
    {
        App(9212);
        var got = Body(await api.Get("api/Auth/GetApplicationConfig?applicationConfigId=9212"));
        Assert.Equal(("Admin App 9212", "http://127.0.0.1:5100/core/"), (Str(got, "name"), Str(got, "apiUrl")));
        Assert.Contains(Body(await api.Get("api/Auth/GetApplicationConfigList", Admin)).EnumerateArray(), a => a.GetProperty("id").GetInt32() == 9212);
        Assert.Contains(Body(await api.Get("api/Auth/GetApplicationConfigNameList")).EnumerateArray(), a => a.GetProperty("id").GetInt32() == 9212 && Str(a, "name") == "Admin App 9212");

        var update = new { ApplicationConfigId = 9212, Name = "Renamed 9212", Description = "new", ApiUrl = "http://127.0.0.1:5100/core/", PrimaryColor = "#000000", IsSoldCount = true, MobileADSize = "300x50", PhoneNumber = "09266000099", DailySMSLimitCount = 7 };
        Assert.Equal(200, Code(await api.Post("api/Auth/UpdateApplicationConfig", update, Admin)));
        var row = api.Db(c => c.ApplicationConfig.Single(a => a.Id == 9212));
        Assert.Equal(("Renamed 9212", "#000000", true, "09266000099", 7), (row.Name, row.PrimaryColor, row.IsSoldCount, row.PhoneNumber, row.DailySMSLimitCount));
        Assert.Equal("300x50", Str(Body(await api.Get("api/Auth/GetApplicationConfig?applicationConfigId=9212")), "adSize"));

        Assert.Equal(500, Status(await api.Post("api/Auth/UpdateApplicationConfig", new { ApplicationConfigId = 9299, Name = "x" }, Admin)));
        Assert.Equal(204, Status(await api.Get("api/Auth/GetApplicationConfig?applicationConfigId=9299")));
        Assert.Equal(401, Status(await api.Get("api/Auth/GetApplicationConfigList")));
    }

    [Fact]
    public async Task Sending_settings_are_created_paged_and_updated_by_sellers_only()
    {
        App(9213);
        var types = Body(await api.Get("api/Auth/GetSendingActionType")).EnumerateArray().ToList();
        Assert.Equal(8, types.Count);
        Assert.Equal("ForgotPasswordSeller", Str(types[1], "actionName"));

        Assert.Equal(200, Code(await api.Post("api/Auth/CreateSendingSetting?ApplicationConfigId=9213&SendingActionTypeId=2&IsSendSMS=true&IsSendEmail=false", null, Seller)));
        Assert.Equal(200, Code(await api.Post("api/Auth/CreateSendingSetting?ApplicationConfigId=9213&SendingActionTypeId=5&IsSendSMS=false&IsSendEmail=true", null, Seller)));
        Assert.Equal(409, Code(await api.Post("api/Auth/CreateSendingSetting?ApplicationConfigId=9213&SendingActionTypeId=2&IsSendSMS=false&IsSendEmail=false", null, Seller)));
        Assert.Equal(401, Status(await api.Post("api/Auth/CreateSendingSetting?ApplicationConfigId=9213&SendingActionTypeId=3", null, Buyer)));
        Assert.Equal(2, api.Db(c => c.SendingSetting.Count(s => s.ApplicationConfigId == 9213)));

        var page2 = Body(await api.Get("api/Auth/GetAllSendingSetting?ApplicationConfigId=9213&PageNumber=2&PageSize=1", Seller)).EnumerateArray().Single();
        Assert.Equal(("RegistrationSeller", "Admin App 9213", true), (Str(page2, "actionName"), Str(page2, "applicationConfigName"), page2.GetProperty("isSendEmail").GetBoolean()));
        Assert.Equal(401, Status(await api.Get("api/Auth/GetAllSendingSetting?ApplicationConfigId=9213&PageNumber=1&PageSize=5", Buyer)));

        int id = page2.GetProperty("id").GetInt32();
        var update = await api.Send(HttpMethod.Get, "api/Auth/UpdateSendingSetting", new { Id = id, ApplicationConfigId = 9213, SendingActionTypeId = 6, IsSendSMS = true, IsSendEmail = true }, Seller);
        Assert.Equal(200, Code(update));
        var row = api.Db(c => c.SendingSetting.Single(s => s.Id == id));
        Assert.Equal((6, true, true, UserId("seller@shop1.local")), (row.SendingActionTypeId, row.IsSendSMS, row.IsSendEmail, row.UpdatedBy.Value));
        Assert.Equal(204, Code(await api.Send(HttpMethod.Get, "api/Auth/UpdateSendingSetting", new { Id = 999999, ApplicationConfigId = 9213 }, Seller)));
        Assert.Equal(401, Status(await api.Send(HttpMethod.Get, "api/Auth/UpdateSendingSetting", new { Id = id, ApplicationConfigId = 9213 }, Buyer)));
    }

    [Fact]
    public async Task Send_notification_pushes_to_fcm_with_the_apps_buyer_key_and_the_fcm_key_is_read()
    {
        Assert.Equal(200, Status(await api.Post("api/Auth/SendNotification?UserId=926601&applicatinConfigId=3", null, Admin)));
        var push = (await api.Kept("push")).EnumerateArray().Single(p => p.GetProperty("To")[0].GetString() == "/topics/926601");
        Assert.Equal(("buyer-key-shop3", "id=3002"), (Str(push, "Key"), Str(push, "Sender")));
        Assert.Equal("You received point from seller.", push.GetProperty("Message").GetProperty("notification").GetProperty("body").GetString());

        var key = Body(await api.Get("api/Auth/GetFCMKey?applicatinConfigId=3", Admin));
        Assert.Equal(("seller-key-shop3", "3001", "buyer-key-shop3", "3002"), (Str(key, "token_Key_Seller"), Str(key, "sender_Id_Seller"), Str(key, "token_Key_Buyer"), Str(key, "sender_Id_Buyer")));
        Assert.Equal(204, Status(await api.Get("api/Auth/GetFCMKey?applicatinConfigId=9299", Admin)));
        Assert.Equal(500, Status(await api.Post("api/Auth/SendNotification?UserId=926602&applicatinConfigId=9299", null, Admin)));
    }

    [Fact]
    public async Task Social_media_and_application_info_are_added_and_changed_by_sellers_and_shown_in_the_app_setting()
    {
        App(9214, withSetting: true);
        var kinds = Body(await api.Get("api/Auth/GetAllSocialMedia")).EnumerateArray().Select(k => Str(k, "name")).ToList();
        Assert.Equal(new[] { "Facebook", "Viber", "Telegram" }, kinds);

        Assert.Equal("Successfully Created.", Str(Body(await api.Post("api/Auth/AddAndChangeSocialMedia?ApplicationConfigId=9214&Config_SocialMediaId=3&ActionUrl=http://t.me/old", null, Seller)), "message"));
        await api.Post("api/Auth/AddAndChangeSocialMedia?ApplicationConfigId=9214&Config_SocialMediaId=1&ActionUrl=http://fb.com/shop9214", null, Seller);
        Assert.Equal("Successfully updated", Str(Body(await api.Post("api/Auth/AddAndChangeSocialMedia?ApplicationConfigId=9214&Config_SocialMediaId=3&ActionUrl=http://t.me/shop9214", null, Seller)), "message"));

        Assert.Equal("Successfully Created.", Str(Body(await api.Post("api/Auth/AddAndChangeApplicationInfo?ApplicationConfigId=9214&Address=1 Old Road&PhoneNo=09266000041", null, Seller)), "message"));
        Assert.Equal("Successfully updated", Str(Body(await api.Post("api/Auth/AddAndChangeApplicationInfo?ApplicationConfigId=9214&Address=9 New Road&PhoneNo=09266000042&AndroidDownLoadLink=http://play/9214", null, Seller)), "message"));
        foreach (var other in new[] { Buyer, Admin })
        {
            Assert.Equal(401, Status(await api.Post("api/Auth/AddAndChangeSocialMedia?ApplicationConfigId=9214&Config_SocialMediaId=2&ActionUrl=x", null, other)));
            Assert.Equal(401, Status(await api.Post("api/Auth/AddAndChangeApplicationInfo?ApplicationConfigId=9214&Address=x", null, other)));
        }
        Assert.Equal(2, api.Db(c => c.SocialMedia.Count(s => s.ApplicationConfigId == 9214)));
        Assert.Equal(1, api.Db(c => c.ApplicationInfo.Count(s => s.ApplicationConfigId == 9214)));

        var setting = Body(await api.Get("api/Auth/GetApplicationSetting?applicationConfigId=9214"));
        Assert.Equal(new[] { "http://fb.com/shop9214", "http://t.me/shop9214" }, setting.GetProperty("socialMedia").EnumerateArray().Select(s => Str(s, "actionUrl")));
        Assert.Equal(("9 New Road", "09266000042"), (Str(setting, "address"), Str(setting, "phoneNo")));
    }

    [Fact]
    public async Task Image_recovery_stores_each_user_image_again_in_three_sizes_and_deletes_the_old_objects()
    {
        App(9215);
        await CreateUser("09266000051", 9215, Admin, image: Png1x1);
        await CreateUser("pic@admin.test", 9215, Admin);
        int pic = api.Db(c => c.User.Single(u => u.Email == "pic@admin.test").Id);
        Assert.Equal(200, Code(await api.Post("api/Auth/UpdateUserByAdmin", new { UserId = pic, ApplicationConfigId = 9215, ImageContent = Png1x1, Extension = "png" }, Admin)));
        var before = api.Db(c => c.UserImage.Where(i => c.User.Any(u => u.Id == i.UserId && u.ApplicationConfigId == 9215)).OrderBy(i => i.Id).ToList());
        Assert.Equal(2, before.Count);
        foreach (var img in before)
            Assert.Equal(200, (int)(await api.Stubs.GetAsync(img.Url)).StatusCode);

        Assert.Equal(200, Code(await api.Post("api/Auth/ImageRecovery?appConfigId=9215", null, Admin)));

        var after = api.Db(c => c.UserImage.Where(i => before.Select(b => b.Id).Contains(i.Id)).OrderBy(i => i.Id).ToList());
        foreach (var (old, now) in before.Zip(after))
        {
            Assert.Equal(3, new[] { now.Url, now.ThumbnailUrl, now.MiniUrl }.Distinct().Count());
            Assert.DoesNotContain(now.Url, new[] { old.Url, old.ThumbnailUrl });
            foreach (var (url, size) in new[] { (now.Url, 1080), (now.ThumbnailUrl, 220), (now.MiniUrl, 100) })
            {
                Assert.Equal((size, size), JpegSize(await api.Stubs.GetByteArrayAsync(url)));
            }
            Assert.Equal(404, (int)(await api.Stubs.GetAsync(old.Url)).StatusCode);
            Assert.Equal(404, (int)(await api.Stubs.GetAsync(old.ThumbnailUrl)).StatusCode);
        }
        Assert.Equal(401, Status(await api.Post("api/Auth/ImageRecovery?appConfigId=9215", null)));
    }
}
