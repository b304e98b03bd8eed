/*
 * Runs the administration endpoints of the auth API end to end through the shared ApiFixture. Each
 * test seeds its own application rows straight into the database, calls routes under api/Auth with
 * an admin, seller, buyer or no bearer token, and checks both the JSON reply and the stored rows.
 * Small helpers unwrap the fixture's {status, body} envelope. Role permissions are set through the
 * core service on the stub host, and stored files are fetched back from the stub host to check
 * their bytes. All tests share one database, so each test keeps to its own app ids, phone numbers
 * and e-mail addresses to avoid clashing rows.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Auth.API.Models;
using Auth.Models;

namespace Auth.API.Tests;

/// <summary>Issue 9: administration jobs. Own data: phones 09266xxxxxx, e-mails *@admin.test, apps 9201-9299.</summary>
[Collection("api")]
public class AdministrationTests(ApiFixture api)
{
    /// <summary>
    /// Base64 image content sent as ImageContent when a user is created or updated; the image
    /// recovery test expects every stored copy of it to read back as a square JPEG of a fixed size.
    /// </summary>
    private const string Png1x1 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";
    /// <summary>
    /// A named null for the token argument: the fixture adds an Authorization header only for a
    /// non-null token, so calls given None go out unauthenticated.
    /// </summary>
    private const string None = null;

    /// <summary>
    /// The default "admin" is a marker, not a token: it is swapped for a freshly issued admin token
    /// on every call, while any other string, such as a Seller or Buyer token, is sent unchanged.
    /// </summary>
    private Task<JsonElement> Post(string route, object body = null, string token = "admin") => api.Post("api/Auth/" + route, body, token == "admin" ? Admin : token);
    /// <summary>
    /// Unlike Post, Get sends no token by default, so a route that needs a caller must be given
    /// Admin, Seller or Buyer explicitly.
    /// </summary>
    private Task<JsonElement> Get(string route, string token = null) => api.Get("api/Auth/" + route, token);
    /// <summary>
    /// Status is the HTTP code the fixture recorded; Code below reads the statusCode field inside
    /// the reply body. The tests assert on one or the other, so the two are kept as separate
    /// helpers.
    /// </summary>
    private static int Status(JsonElement r) => r.GetProperty("status").GetInt32();
    private static JsonElement Body(JsonElement r) => r.GetProperty("body");
    private static string Str(JsonElement e, string name) => e.GetProperty(name).GetString();
    private static int Int(JsonElement e, string name) => e.GetProperty(name).GetInt32();
    private static int Code(JsonElement r) => Int(Body(r), "statusCode");
    private static string Msg(JsonElement r) => Str(Body(r), "message");

    /// <summary>
    /// Matches the e-mail exactly and throws unless there is exactly one such user, so every e-mail
    /// a test creates must be unique in the shared database.
    /// </summary>
    private int UserId(string email) => api.Db(c => c.User.Single(u => u.Email == email).Id);
    /// <summary>
    /// A property, so each read issues a new token for the seeded admin account through the
    /// fixture.
    /// </summary>
    private string Admin => api.TokenFor(UserId("admin@shop1.local"));
    private string Seller => api.TokenFor(UserId("seller@shop1.local"));
    private string Buyer => api.TokenFor(UserId("buyer@shop1.local"));

    /// <summary>An application of this class's own, pointing at the core stand-in; optionally with a settings row.</summary>
    private void App(int id, bool withSetting = false) => api.Db(c =>
    {
        // ApiUrl points at the core service on the stub host, which answers the role permission
        // calls. The tests later compare against ProjectVersion 1 and DailySMSLimitCount 10 as the
        // starting values.
        c.ApplicationConfig.Add(new ApplicationConfig { Id = id, Name = "Admin App " + id, ApiUrl = "http://127.0.0.1:5100/core/", DailySMSLimitCount = 10, ProjectVersion = 1 });
        // The member point, wish list and sold count switches and the social media test need an
        // existing settings row; the settings creation test calls App without one because a second
        // create for the same app must fail.
        if (withSetting)
            c.ApplicationSetting.Add(new ApplicationSetting { ApplicationCofigId = id, WebsiteUrl = "http://shop" + id, PointTypeId = 1 });
        // The SaveChanges count is returned only to give the Db callback a result type.
        return c.SaveChanges();
    });

    /// <summary>
    /// Every created user gets password secret1 and RoleId 1; the token defaults to the admin
    /// marker that Post replaces.
    /// </summary>
    private Task<JsonElement> CreateUser(string emailOrPhone, int app, string token = "admin", int customizeRoleId = 0, string image = null) =>
        Post("CreateUserByAdmin", new { ApplicationConfigId = app, EmailOrPhoneNo = emailOrPhone, Name = "Staff " + emailOrPhone, Password = "secret1", RoldId = 1, CustomizeRoleId = customizeRoleId, ImageContent = image, Extension = "jpg" }, token);

    /// <summary>Sets a role's permissions in the core stand-in.</summary>
    private Task<JsonElement> Grant(int roleId, params (string Module, string Action)[] grants) =>
        api.Post("http://127.0.0.1:5100/core/api/RoleAuthentication/UpdateRoleAuthentication/",
            new { RoleId = roleId, Settings = grants.Select(g => new { ModuleName = g.Module, ActionName = g.Action, IsAllowed = true }) }, "set-up");

    /// <summary>Width and height from a JPEG's start-of-frame segment.</summary>
    private static (int, int) JpegSize(byte[] b)
    {
        // Walks JPEG marker segments, starting after the two-byte start-of-image marker. Each step
        // skips the two marker bytes plus the big-endian segment length at i+2 and i+3, which
        // counts its own two bytes: an APP0 segment at i=2 with length 16 moves i to 20. The i+8
        // bound keeps the frame header fields in range.
        for (int i = 2; i + 8 < b.Length; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            if (b[i + 1] is 0xC0 or 0xC1 or 0xC2) return (b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
        // With no frame header found, as for data that is not a JPEG, (0, 0) comes back and every
        // size assertion fails.
        return (0, 0);
    }

    [Fact]
    public async Task Terms_and_conditions_are_created_listed_read_updated_and_deleted()
    {
        App(9201);
        int admin = UserId("admin@shop1.local");
        Assert.Equal("Successfully Added.", Msg(await Post("CreateTermsAndConditions", new { ApplicationConfigid = 9201, Title = "Returns", Description = "Within 7 days" })));
        await Post("CreateTermsAndConditions", new { ApplicationConfigid = 9201, Title = "Delivery", Description = "Two days" });

        var list = Body(await Get("GetTermsAndConditions?ApplicationConfigId=9201")).EnumerateArray().ToList();
        // The list keeps creation order, and createdBy holds the id of the admin whose token made
        // the call.
        Assert.Equal(new[] { ("Returns", admin), ("Delivery", admin) }, list.Select(t => (Str(t, "title"), Int(t, "createdBy"))));
        // Ids are taken from the listing because the create replies return only a message.
        int returns = Int(list[0], "id"), delivery = Int(list[1], "id");
        Assert.Equal("Two days", Str(Body(await Get($"GetTermsAndConditionsDetail?Id={delivery}&ApplicationConfigId=9201")), "description"));

        Assert.Equal("Successfully Updated.", Msg(await Post("UpdateTermsAndConditions", new { Id = returns, ApplicationConfigId = 9201, Title = "Refunds", Description = "Within 14 days" })));
        // Read from the database to prove the update also recorded the caller in UpdatedBy.
        var row = api.Db(c => c.Terms.Single(t => t.Id == returns));
        Assert.Equal(("Refunds", "Within 14 days", admin), (row.Title, row.Description, row.UpdatedBy));

        // Delete takes both ids in the query string and sends no body.
        Assert.Equal("Successfully Deleted.", Msg(await Post($"DeleteTermsAndConditions?Id={delivery}&ApplicationConfigId=9201")));
        // Only the updated row is left, so delete removed just the targeted row of this app.
        Assert.Equal(new[] { "Refunds" }, api.Db(c => c.Terms.Where(t => t.AppConfigId == 9201).Select(t => t.Title).ToList()));
    }

    [Fact]
    public async Task Terms_refuse_callers_without_a_token_and_rows_of_another_app()
    {
        App(9202);
        // Inserted directly so the row belongs to app 9202 and no API call has touched it.
        var id = api.Db(c => { var t = new Terms { AppConfigId = 9202, Title = "Kept", Description = "d", CreatedDate = DateTime.Now }; c.Terms.Add(t); c.SaveChanges(); return t.Id; });

        // With no Authorization header the create is refused with 401.
        Assert.Equal(401, Status(await Post("CreateTermsAndConditions", new { ApplicationConfigid = 9202, Title = "x" }, None)));
        // The row is asked for under app 9201 although it belongs to 9202; the lookup matches on
        // both ids, finds nothing and answers 204.
        Assert.Equal(204, Status(await Get($"GetTermsAndConditionsDetail?Id={id}&ApplicationConfigId=9201")));
        // Update and delete for a row of another app both answer 500.
        Assert.Equal(500, Status(await Post("UpdateTermsAndConditions", new { Id = id, ApplicationConfigId = 9201, Title = "x" })));
        Assert.Equal(500, Status(await Post($"DeleteTermsAndConditions?Id={id}&ApplicationConfigId=9201")));
        // The title is unchanged, so neither refused call wrote to the row.
        Assert.Equal("Kept", api.Db(c => c.Terms.Single(t => t.Id == id).Title));
    }

    [Fact]
    public async Task Admin_creates_sellers_by_phone_and_email_and_updates_them()
    {
        App(9203);
        int admin = UserId("admin@shop1.local");
        // The reply's user object echoes the phone number and the password as sent.
        var user = Body(await CreateUser("09266000001", 9203, customizeRoleId: 3)).GetProperty("user");
        Assert.Equal(("09266000001", "secret1"), (Str(user, "phoneNo"), Str(user, "password")));
        Assert.Equal("clerk@admin.test", Str(Body(await CreateUser("clerk@admin.test", 9203, customizeRoleId: 3)).GetProperty("user"), "email"));

        var users = api.Db(c => c.User.Where(u => u.ApplicationConfigId == 9203).OrderBy(u => u.Id).ToList());
        // A phone sign-up stores PhoneNo with LoginMethod "phone"; an e-mail sign-up leaves
        // PhoneNo null with "email". The (int?) cast gives the expected tuples the same element
        // type as the nullable CustomizeRoleId so the sequences compare.
        Assert.Equal(new[] { ("09266000001", "phone", (int?)3), (null, "email", 3) }, users.Select(u => (u.PhoneNo, u.LoginMethod, u.CustomizeRoleId)));
        // Both users get UserTypeId 2, RoleId 1 from the request, CreatedBy set to the admin, and
        // IsActive.
        Assert.All(users, u => Assert.Equal((2, 1, admin, true), (u.UserTypeId, u.RoleId.Value, u.CreatedBy, u.IsActive)));
        // One verification code row is expected for each created user.
        Assert.Equal(2, api.Db(c => c.UserVerificationCode.Count(v => v.UserId == users[0].Id || v.UserId == users[1].Id)));

        // CustomizeRoleId 0 is sent, yet the next check expects 3, so zero leaves the custom role
        // as it was while RoleId and the password change.
        var update = await Post("UpdateUserByAdmin", new { UserId = users[0].Id, ApplicationConfigId = 9203, Name = "Chief Clerk", RoleId = 2, CustomizeRoleId = 0, NewPassword = "secret2" });
        Assert.Equal(200, Code(update));
        var changed = api.Db(c => c.User.Single(u => u.Id == users[0].Id));
        Assert.Equal(("Chief Clerk", 2, 3, admin), (changed.Name, changed.RoleId.Value, changed.CustomizeRoleId.Value, changed.UpdatedBy.Value));
        // Logging in unauthenticated with the new password and getting back the same user id
        // proves the password change was stored.
        var login = await Post("sellerLogin", new { EmailOrPhoneNo = "09266000001", Password = "secret2" }, None);
        Assert.Equal(users[0].Id, Int(Body(login).GetProperty("user"), "id"));
    }

    [Fact]
    public async Task Create_and_update_by_admin_refuse_bad_names_taken_accounts_and_unknown_users()
    {
        App(9204);
        await CreateUser("09266000011", 9204);
        // A too-short number, a malformed e-mail and a phone number already taken are each refused
        // with 401 in both the HTTP status and the body code.
        foreach (var bad in new[] { "0911", "not-an-email", "09266000011" })
        {
            var r = await CreateUser(bad, 9204);
            Assert.Equal((401, 401), (Status(r), Code(r)));
        }
        // Only the first, valid user was stored.
        Assert.Equal(1, api.Db(c => c.User.Count(u => u.ApplicationConfigId == 9204)));
        // A buyer of app 1 cannot be updated through this route and is answered with the invalid
        // e-mail or phone message.
        var buyer = await Post("UpdateUserByAdmin", new { UserId = UserId("buyer@shop1.local"), ApplicationConfigId = 1, Name = "Renamed" });
        Assert.Equal(("Invalid email or phone no.", 401), (Msg(buyer), Status(buyer)));
        // Creating a user without a token is refused.
        Assert.Equal(401, Status(await CreateUser("09266000012", 9204, None)));
    }

    [Fact]
    public async Task Apps_15_and_3_let_an_admin_create_and_update_users_only_when_the_core_allows_the_role()
    {
        App(9205);
        await Post("CreateRole", new { ApplicationConfigId = 9205, Name = "Hiring" });
        int roleId = api.Db(c => c.CustomizeRole.Single(r => r.ApplicationConfigId == 9205).Id);
        await CreateUser("09266000021", 9205, customizeRoleId: roleId);
        // The hirer belongs to app 9205 but acts on app 3, where the admin jobs depend on the
        // permissions the core reports for the caller's custom role.
        var hirer = api.TokenFor(api.Db(c => c.User.Single(u => u.PhoneNo == "09266000021").Id));

        // View alone on UserAccount is not enough: both create and update in app 3 are refused.
        await Grant(roleId, ("UserAccount", "View"));
        Assert.Equal(401, Status(await CreateUser("09266000022", 3, hirer)));
        Assert.Equal(401, Status(await Post("UpdateUserByAdmin", new { UserId = 1, ApplicationConfigId = 3, Name = "x" }, hirer)));
        // The refused create wrote no row.
        Assert.False(api.Db(c => c.User.Any(u => u.PhoneNo == "09266000022")));

        // Once Create/Edit is granted in the core, the same calls succeed.
        await Grant(roleId, ("UserAccount", "Create/Edit"));
        Assert.Equal(200, Status(await CreateUser("09266000022", 3, hirer)));
        var created = api.Db(c => c.User.Single(u => u.PhoneNo == "09266000022"));
        // The new user belongs to the app named in the request, not to the hirer's own app.
        Assert.Equal(3, created.ApplicationConfigId);
        Assert.Equal(200, Code(await Post("UpdateUserByAdmin", new { UserId = created.Id, ApplicationConfigId = 3, Name = "Hired Three" }, hirer)));
        Assert.Equal("Hired Three", api.Db(c => c.User.Single(u => u.Id == created.Id).Name));
    }

    [Fact]
    public async Task Roles_are_created_renamed_listed_counted_described_and_deleted()
    {
        App(9206);
        Assert.Equal(200, Code(await Post("CreateRole", new { ApplicationConfigId = 9206, Name = "Packer" })));
        Assert.Equal(200, Code(await Post("CreateRole", new { ApplicationConfigId = 9206, Name = "Cashier" })));
        var roles = Body(await Get("GetRole?applicationConfigId=9206", Admin)).EnumerateArray().ToList();
        // Cashier comes first although it was created second.
        Assert.Equal(new[] { "Cashier", "Packer" }, roles.Select(r => Str(r, "name")));
        int cashier = Int(roles[0], "id"), packer = Int(roles[1], "id");

        Assert.Equal(200, Code(await Post("UpdateRole", new { Id = packer, ApplicationConfigId = 9206, Name = "Driver" })));
        Assert.Equal("Driver", api.Db(c => c.CustomizeRole.Single(r => r.Id == packer).Name));

        // Cashier gets two users: one at creation and one moved onto the role by an update.
        await CreateUser("09266000031", 9206, customizeRoleId: cashier);
        await CreateUser("cash2@admin.test", 9206);
        int cash2 = UserId("cash2@admin.test");
        await Post("UpdateUserByAdmin", new { UserId = cash2, ApplicationConfigId = 9206, CustomizeRoleId = cashier });

        var counts = Body(await Get("GetRoleWithUserCount?applicationConfigId=9206", Admin));
        var byName = counts.GetProperty("roleList").EnumerateArray().ToDictionary(r => Str(r, "name"));
        // totalUserCount counts both users of the app, and the renamed role Driver has none.
        Assert.Equal((2, 2, 0), (Int(counts, "totalUserCount"), Int(byName["Cashier"], "userCount"), Int(byName["Driver"], "userCount")));
        Assert.Contains(byName["Cashier"].GetProperty("userInfoList").EnumerateArray(), u => Str(u, "email") == "cash2@admin.test");

        // The role is then described with the token of a user holding that role, not with the
        // admin's token.
        var cashierToken = api.TokenFor(cash2);
        await Grant(cashier, ("Order", "View"), ("Order", "Refund"));
        var info = Body(await Get($"GetRoleInfoByRoleId?ApplicationConfigId=9206&RoleId={cashier}", cashierToken));
        Assert.Equal(("Cashier", 2), (Str(info, "name"), Int(info, "userCount")));
        var settings = info.GetProperty("authenticationSettingList").EnumerateArray().ToList();
        // The permission settings come from the core and keep the order in which they were
        // granted.
        Assert.Equal(new[] { "View", "Refund" }, settings.Select(s => Str(s, "actionName")));
        Assert.All(settings, s => Assert.Equal((cashier, "Order", true), (Int(s, "roleId"), Str(s, "moduleName"), s.GetProperty("isAllowed").GetBoolean())));

        Assert.Equal(200, Code(await Post("DeleteRole", new { ApplicationConfigId = 9206, RoleId = cashier })));
        // Deleting the role also clears it from every user of the app who held it.
        Assert.False(api.Db(c => c.User.Any(u => u.ApplicationConfigId == 9206 && u.CustomizeRoleId == cashier)));
        // Asks the core on the stub host directly with the cashier's token; an empty list shows
        // the role's permissions were removed there as well.
        var request = new HttpRequestMessage(HttpMethod.Get, "/core/api/RoleAuthentication/GetAuthSettingListByRoleId");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", cashierToken);
        Assert.Equal("[]", await (await api.Stubs.SendAsync(request)).Content.ReadAsStringAsync());
        Assert.Equal(new[] { "Driver" }, Body(await Get("GetRole?applicationConfigId=9206", Admin)).EnumerateArray().Select(r => Str(r, "name")));
    }

    [Fact]
    public async Task Roles_refuse_duplicate_names_and_describe_missing_roles_as_empty()
    {
        App(9207);
        await Post("CreateRole", new { ApplicationConfigId = 9207, Name = "Keeper" });
        await Post("CreateRole", new { ApplicationConfigId = 9207, Name = "Guard" });
        int guard = api.Db(c => c.CustomizeRole.Single(r => r.ApplicationConfigId == 9207 && r.Name == "Guard").Id);
        // The duplicate check ignores case and surrounding spaces: " keeper " clashes with
        // "Keeper" and is refused with 400.
        Assert.Equal(400, Code(await Post("CreateRole", new { ApplicationConfigId = 9207, Name = " keeper " })));
        // Renaming a role to another role's name in any case is refused too.
        Assert.Equal(400, Code(await Post("UpdateRole", new { Id = guard, ApplicationConfigId = 9207, Name = "KEEPER" })));
        // Keeping a role's own name on update is allowed.
        Assert.Equal(200, Code(await Post("UpdateRole", new { Id = guard, ApplicationConfigId = 9207, Name = "Guard" })));
        Assert.Equal(2, api.Db(c => c.CustomizeRole.Count(r => r.ApplicationConfigId == 9207)));

        // Guard is asked for under app 9206, where it does not exist; the reply is an empty object
        // with id 0 and a null settings list instead of an error.
        var missing = Body(await Get($"GetRoleInfoByRoleId?ApplicationConfigId=9206&RoleId={guard}", Admin));
        Assert.Equal((0, JsonValueKind.Null), (Int(missing, "id"), missing.GetProperty("authenticationSettingList").ValueKind));
        // An app with no roles gives a null roleList rather than an empty array.
        Assert.Equal(JsonValueKind.Null, Body(await Get("GetRoleWithUserCount?applicationConfigId=9298", Admin)).GetProperty("roleList").ValueKind);
    }

    /// <summary>
    /// The three switches share one route pattern, Set{setting}Setting and Get{setting}Setting; the
    /// wish list and sold count routes take the same query flag name.
    /// </summary>
    [Theory]
    [InlineData(9208, "MemberPoint", "IsMemberpoint")]
    [InlineData(9209, "WishListCount", "IsWishListAndSoldCount")]
    [InlineData(9210, "SoldCount", "IsWishListAndSoldCount")]
    public async Task Member_point_wish_list_and_sold_count_settings_are_set_and_read(int app, string setting, string flag)
    {
        // The settings row is needed because the member point switch is stored on the settings row
        // as well.
        App(app, withSetting: true);
        // Toggling true, false, true reads each value back after a change and ends on true for the
        // stored check below.
        foreach (var on in new[] { true, false, true })
        {
            Assert.Equal(200, Code(await Post($"Set{setting}Setting?applicationConfigId={app}&{flag}={on}")));
            var got = Body(await Get($"Get{setting}Setting?applicationConfigId={app}", Admin));
            Assert.Equal(("Admin App " + app, on), (Str(got, "applicationName"), got.GetProperty("isbool").GetBoolean()));
        }
        var (config, stored) = api.Db(c => (c.ApplicationConfig.Single(a => a.Id == app), c.ApplicationSetting.Single(s => s.ApplicationCofigId == app)));
        // Member point must be set on both the config and the settings row; the other two switches
        // are checked on the config only.
        Assert.True(setting switch { "MemberPoint" => config.IsMemberpoint && stored.IsMemberpoint, "WishListCount" => config.IsWishList, _ => config.IsSoldCount });

        // For an app with no rows, set answers 400 and get returns a null name and false.
        Assert.Equal(400, Code(await Post($"Set{setting}Setting?applicationConfigId=9299&{flag}=true")));
        var none = Body(await Get($"Get{setting}Setting?applicationConfigId=9299", Admin));
        Assert.Equal((JsonValueKind.Null, false), (none.GetProperty("applicationName").ValueKind, none.GetProperty("isbool").GetBoolean()));
    }

    [Fact]
    public async Task Application_settings_are_created_read_with_unit_type_payments_and_qr_code_listed_and_updated()
    {
        App(9211);
        var create = new { ApplicationConfigid = 9211, AppVersion = "3.0", Delivery = "express", Phase2 = true, IsMemberpoint = true, IsShowSoldListCount = true, PointTypeId = 2 };
        Assert.Equal(200, Code(await Post("CreateApplicationSetting", create)));
        // A second create for the same app is refused, so an app has at most one settings row
        // through this route.
        Assert.Equal(400, Code(await Post("CreateApplicationSetting", create)));
        var config = api.Db(c => c.ApplicationConfig.Single(a => a.Id == 9211));
        // Create copies IsMemberpoint and IsShowSoldListCount onto the config's flags and leaves
        // IsWishList false; with Phase2 true the tests expect ProjectVersion to go from 1 to 2.
        Assert.Equal((true, true, false, 2), (config.IsMemberpoint, config.IsSoldCount, config.IsWishList, config.ProjectVersion.Value));

        var got = Body(await Get("GetApplicationSetting?applicationConfigId=9211"));
        // AppVersion comes back as androidVersion, and PointTypeId 2 is shown by name.
        Assert.Equal(("Admin App 9211", "3.0", "express", "Points"), (Str(got, "applicationConfigName"), Str(got, "androidVersion"), Str(got, "delivery"), Str(got, "pointType")));
        Assert.Equal(0, Int(got.GetProperty("paymentMethod"), "paymentCount"));
        Assert.Contains(Body(await Get("GetApplicationSettingList", Admin)).EnumerateArray(), s => Int(s, "applicationCofigId") == 9211 && Str(s, "pointType") == "Coins");

        var update = new { ApplicationCofigId = 9211, AppVersion = "3.2", IsShowWishListCount = true, PointTypeId = 1, WebsiteUrl = "http://shop9211.admin.test", SellerAndroidVersion = "5.4" };
        Assert.Equal(200, Code(await Post("UpdateApplicationSetting", update)));
        var stored = api.Db(c => c.ApplicationSetting.Single(s => s.ApplicationCofigId == 9211));
        // Fields left out of the update, such as Phase2, are stored as false rather than kept.
        Assert.Equal(("3.2", "5.4", false), (stored.AppVersion, stored.SellerAndroidVersion, stored.Phase2));
        config = api.Db(c => c.ApplicationConfig.Single(a => a.Id == 9211));
        // The flags follow the update: omitted ones become false, IsShowWishListCount sets
        // IsWishList, and with Phase2 false ProjectVersion returns to 1.
        Assert.Equal((false, false, true, 1), (config.IsMemberpoint, config.IsSoldCount, config.IsWishList, config.ProjectVersion.Value));
        Assert.Equal("http://shop9211.admin.test", Str(Body(await Get("GetWebsiteUrl?applicationConfigId=9211")), "websiteUrl"));
        var android = Body(await Get("GetSellerAndroidVersion?applicationConfigId=9211"));
        // The seller download link is built from the public file path on the stub host.
        Assert.Equal(("5.4", "http://127.0.0.1:5100/_public/img/apk/seller.apk"), (Str(android, "sellerAndroidVersion"), Str(android, "sellerAndroidLink")));
        // Updating settings of an unknown app answers 404 in the body.
        Assert.Equal(404, Code(await Post("UpdateApplicationSetting", new { ApplicationCofigId = 9299 })));

        // App 3 comes from the seeded data, with one payment method and a point type already set.
        var shop3 = Body(await Get("GetApplicationSetting?applicationConfigId=3"));
        var payment = shop3.GetProperty("paymentMethod");
        Assert.Equal(("Stars", 1, "http://127.0.0.1:5100/_public/payment/cod.png"), (Str(shop3, "pointType"), Int(payment, "paymentCount"), payment.GetProperty("paymentImgUrl")[0].GetString()));
        // The QR code is a data URL; the part after the comma is base64, and its first two bytes
        // 0xFF 0xD8 are the JPEG start-of-image marker.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, Convert.FromBase64String(Str(shop3, "downLoadQRCode").Split(',')[1]).Take(2));
        Assert.Equal(204, Status(await Get("GetApplicationSetting?applicationConfigId=9299")));
    }

    [Fact]
    public async Task Seller_app_upload_stores_the_apk_on_s3_and_becomes_the_current_version()
    {
        var apk = "PK\u0003\u0004 seller app 2.1 beta"u8.ToArray();
        // The form field names CurrentVersion, IsForceUpdate, Description and File are what the
        // upload binds to.
        var form = new MultipartFormDataContent { { new StringContent("2.1 beta"), "CurrentVersion" }, { new StringContent("true"), "IsForceUpdate" }, { new StringContent("Faster checkout"), "Description" } };
        form.Add(new ByteArrayContent(apk), "File", "seller.apk");
        Assert.Equal(200, Code(await Post("UploadSellerApp", form)));

        // The object key is built from the version with the space turned into an underscore: "2.1
        // beta" becomes seller_2.1_beta.apk; the stored size must equal the sent bytes.
        Assert.Contains((await api.Kept("s3")).EnumerateArray(), o => Str(o, "Bucket") == "sample-media-store" && Str(o, "Key") == "img/apk/seller_2.1_beta.apk" && Int(o, "Size") == apk.Length);
        var current = Body(await Get("GetSellerAppVersion"));
        Assert.Equal(("2.1 beta", "Faster checkout", true), (Str(current, "currentVersion"), Str(current, "description"), current.GetProperty("isForceUpdate").GetBoolean()));
        // Downloading appUrl from the stub host returns exactly the uploaded bytes.
        Assert.Equal(apk, await api.Stubs.GetByteArrayAsync(Str(current, "appUrl")));

        // An upload without a file is refused with 400.
        Assert.Equal(400, Code(await Post("UploadSellerApp", new MultipartFormDataContent { { new StringContent("2.2"), "CurrentVersion" } })));
        // The refused upload added no second Seller version record.
        Assert.Equal(1, api.Db(c => c.AppVersion.Count(v => v.AppType == "Seller")));
        var kept = Body(await Get("GetSellerAppVersion"));   // nothing uploaded: the record stays
        Assert.Equal(("2.1 beta", Str(current, "appUrl")), (Str(kept, "currentVersion"), Str(kept, "appUrl")));
    }

    [Fact]
    public async Task Application_config_is_read_listed_named_and_updated()
    {
        App(9212);
        // apiUrl is read back as seeded by App.
        Assert.Equal("http://127.0.0.1:5100/core/", Str(Body(await Get("GetApplicationConfig?applicationConfigId=9212")), "apiUrl"));
        Assert.Contains(Body(await Get("GetApplicationConfigList", Admin)).EnumerateArray(), a => Int(a, "id") == 9212);
        Assert.Contains(Body(await Get("GetApplicationConfigNameList")).EnumerateArray(), a => Int(a, "id") == 9212 && Str(a, "name") == "Admin App 9212");

        // MobileADSize is stored and then returned under the name adSize.
        var update = new { ApplicationConfigId = 9212, Name = "Renamed 9212", PrimaryColor = "#000000", IsSoldCount = true, MobileADSize = "300x50", PhoneNumber = "09266000099", DailySMSLimitCount = 7 };
        Assert.Equal(200, Code(await Post("UpdateApplicationConfig", update)));
        var row = api.Db(c => c.ApplicationConfig.Single(a => a.Id == 9212));
        Assert.Equal(("Renamed 9212", "#000000", true, "09266000099", 7), (row.Name, row.PrimaryColor, row.IsSoldCount, row.PhoneNumber, row.DailySMSLimitCount));
        var got = Body(await Get("GetApplicationConfig?applicationConfigId=9212"));
        Assert.Equal(("Renamed 9212", "300x50"), (Str(got, "name"), Str(got, "adSize")));

        // Updating an unknown app answers 500 and reading it answers 204.
        Assert.Equal(500, Status(await Post("UpdateApplicationConfig", new { ApplicationConfigId = 9299, Name = "x" })));
        Assert.Equal(204, Status(await Get("GetApplicationConfig?applicationConfigId=9299")));
    }

    [Fact]
    public async Task Sending_settings_are_created_paged_and_updated_by_sellers_only()
    {
        App(9213);
        var types = Body(await Get("GetSendingActionType")).EnumerateArray().ToList();
        // The action types are a fixed list of eight, and the second is ForgotPasswordSeller.
        Assert.Equal((8, "ForgotPasswordSeller"), (types.Count, Str(types[1], "actionName")));

        const string create = "CreateSendingSetting?ApplicationConfigId=9213&SendingActionTypeId=";
        // Sellers create settings for action types 2 and 5.
        Assert.Equal(200, Code(await Post(create + "2&IsSendSMS=true", null, Seller)));
        Assert.Equal(200, Code(await Post(create + "5&IsSendEmail=true", null, Seller)));
        // A second setting for the same action type in the same app answers 409.
        Assert.Equal(409, Code(await Post(create + "2", null, Seller)));
        // Buyers are refused, and nothing else was stored.
        Assert.Equal(401, Status(await Post(create + "3", null, Buyer)));
        Assert.Equal(2, api.Db(c => c.SendingSetting.Count(s => s.ApplicationConfigId == 9213)));

        // Page 2 with page size 1 yields the second setting, for action type 5.
        var page2 = Body(await Get("GetAllSendingSetting?ApplicationConfigId=9213&PageNumber=2&PageSize=1", Seller)).EnumerateArray().Single();
        Assert.Equal(("RegistrationSeller", "Admin App 9213", true), (Str(page2, "actionName"), Str(page2, "applicationConfigName"), page2.GetProperty("isSendEmail").GetBoolean()));
        Assert.Equal(401, Status(await Get("GetAllSendingSetting?ApplicationConfigId=9213&PageNumber=1&PageSize=5", Buyer)));

        int id = Int(page2, "id");
        // Update goes through Send as a GET carrying a JSON body, because the Get helper sends no
        // body and the Post helper is fixed to POST.
        Task<JsonElement> Update(int settingId, string token) => api.Send(HttpMethod.Get, "api/Auth/UpdateSendingSetting", new { Id = settingId, ApplicationConfigId = 9213, SendingActionTypeId = 6, IsSendSMS = true, IsSendEmail = true }, token);
        Assert.Equal(200, Code(await Update(id, Seller)));
        var row = api.Db(c => c.SendingSetting.Single(s => s.Id == id));
        // The update moves the setting to action type 6, sets both flags, and records the seller
        // as UpdatedBy.
        Assert.Equal((6, true, true, UserId("seller@shop1.local")), (row.SendingActionTypeId, row.IsSendSMS, row.IsSendEmail, row.UpdatedBy.Value));
        // An unknown setting id answers 204 in the body.
        Assert.Equal(204, Code(await Update(999999, Seller)));
        Assert.Equal(401, Status(await Update(id, Buyer)));
    }

    [Fact]
    public async Task Send_notification_pushes_to_fcm_with_the_apps_buyer_key_and_the_fcm_key_is_read()
    {
        // App 3 is seeded with its notification keys; the message goes to the topic named after
        // the given UserId.
        Assert.Equal(200, Code(await Post("SendNotification?UserId=926601&applicatinConfigId=3")));
        // The push record is picked by its topic because other tests may also push.
        var push = (await api.Kept("push")).EnumerateArray().Single(p => p.GetProperty("To")[0].GetString() == "/topics/926601");
        // The buyer key is used, and the sender is "id=" followed by the buyer sender id that
        // GetFCMKey reports below.
        Assert.Equal(("buyer-key-shop3", "id=3002"), (Str(push, "Key"), Str(push, "Sender")));
        Assert.Equal("You received point from seller.", Str(push.GetProperty("Message").GetProperty("notification"), "body"));

        var key = Body(await Get("GetFCMKey?applicatinConfigId=3", Admin));
        Assert.Equal(("seller-key-shop3", "3001", "buyer-key-shop3", "3002"), (Str(key, "token_Key_Seller"), Str(key, "sender_Id_Seller"), Str(key, "token_Key_Buyer"), Str(key, "sender_Id_Buyer")));
        Assert.Equal(204, Status(await Get("GetFCMKey?applicatinConfigId=9299", Admin)));
        // An unknown app gives 204 when its keys are read and 500 when a notification is sent.
        Assert.Equal(500, Status(await Post("SendNotification?UserId=926602&applicatinConfigId=9299")));
    }

    [Fact]
    public async Task Social_media_and_application_info_are_added_and_changed_by_sellers_and_shown_in_the_app_setting()
    {
        App(9214, withSetting: true);
        // Three social media kinds are seeded, in this order.
        Assert.Equal(new[] { "Facebook", "Viber", "Telegram" }, Body(await Get("GetAllSocialMedia")).EnumerateArray().Select(k => Str(k, "name")));

        const string social = "AddAndChangeSocialMedia?ApplicationConfigId=9214&Config_SocialMediaId=", info = "AddAndChangeApplicationInfo?ApplicationConfigId=9214&Address=";
        // The first call for a kind creates a row, and a later call for the same kind updates it
        // instead of adding another.
        Assert.Equal("Successfully Created.", Msg(await Post(social + "3&ActionUrl=http://t.me/old", null, Seller)));
        await Post(social + "1&ActionUrl=http://fb.com/shop9214", null, Seller);
        Assert.Equal("Successfully updated", Msg(await Post(social + "3&ActionUrl=http://t.me/shop9214", null, Seller)));
        Assert.Equal("Successfully Created.", Msg(await Post(info + "1 Old Road&PhoneNo=09266000041", null, Seller)));
        Assert.Equal("Successfully updated", Msg(await Post(info + "9 New Road&PhoneNo=09266000042", null, Seller)));
        // Only sellers may change these: buyer and admin tokens are refused with 401.
        foreach (var other in new[] { Buyer, Admin })
        {
            Assert.Equal(401, Status(await Post(social + "2&ActionUrl=x", null, other)));
            Assert.Equal(401, Status(await Post(info + "x", null, other)));
        }
        // Two social media rows (kinds 1 and 3) and a single info row remain after the updates.
        Assert.Equal((2, 1), api.Db(c => (c.SocialMedia.Count(s => s.ApplicationConfigId == 9214), c.ApplicationInfo.Count(s => s.ApplicationConfigId == 9214))));

        var setting = Body(await Get("GetApplicationSetting?applicationConfigId=9214"));
        // The app setting lists the links with Facebook's first, then Telegram's, each showing its
        // latest URL.
        Assert.Equal(new[] { "http://fb.com/shop9214", "http://t.me/shop9214" }, setting.GetProperty("socialMedia").EnumerateArray().Select(s => Str(s, "actionUrl")));
        Assert.Equal(("9 New Road", "09266000042"), (Str(setting, "address"), Str(setting, "phoneNo")));
    }

    [Fact]
    public async Task Image_recovery_stores_each_user_image_again_in_three_sizes_and_deletes_the_old_objects()
    {
        App(9215);
        // One user gets the image at creation and the other through an update with the png
        // extension.
        await CreateUser("09266000051", 9215, image: Png1x1);
        await CreateUser("pic@admin.test", 9215);
        Assert.Equal(200, Code(await Post("UpdateUserByAdmin", new { UserId = UserId("pic@admin.test"), ApplicationConfigId = 9215, ImageContent = Png1x1, Extension = "png" })));
        // Image rows are found through the users of this app only.
        var before = api.Db(c => c.UserImage.Where(i => c.User.Any(u => u.Id == i.UserId && u.ApplicationConfigId == 9215)).OrderBy(i => i.Id).ToList());
        Assert.Equal(2, before.Count);
        foreach (var img in before)
            Assert.Equal((1080, 1080), JpegSize(await api.Stubs.GetByteArrayAsync(img.Url)));

        Assert.Equal(200, Code(await Post("ImageRecovery?appConfigId=9215")));

        // The same rows are read again by id, so recovery rewrites the URLs in place instead of
        // adding rows.
        var after = api.Db(c => c.UserImage.Where(i => before.Select(b => b.Id).Contains(i.Id)).OrderBy(i => i.Id).ToList());
        // Both lists are ordered by id, so Zip pairs each row with its own earlier state.
        foreach (var (old, now) in before.Zip(after))
        {
            // Each image is stored again as 1080, 220 and 100 pixel squares in its main, thumbnail
            // and mini URLs.
            foreach (var (url, size) in new[] { (now.Url, 1080), (now.ThumbnailUrl, 220), (now.MiniUrl, 100) })
                Assert.Equal((size, size), JpegSize(await api.Stubs.GetByteArrayAsync(url)));
            // The new main URL differs from both old URLs.
            Assert.DoesNotContain(now.Url, new[] { old.Url, old.ThumbnailUrl });
            // The old main and thumbnail objects are gone from storage and answer 404.
            Assert.Equal(404, (int)(await api.Stubs.GetAsync(old.Url)).StatusCode);
            Assert.Equal(404, (int)(await api.Stubs.GetAsync(old.ThumbnailUrl)).StatusCode);
        }
    }
}
