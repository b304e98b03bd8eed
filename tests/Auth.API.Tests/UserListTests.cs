/*
 * Integration tests, run in the shared "api" collection, for the auth API's user-list, search,
 * count, seller and favourite endpoints. Every test first awaits Users(), which seeds an
 * application config, thirteen users and three images once per process and caches their ids by
 * key. Requests go through Get, which attaches a token for a named seeded user, or through
 * api.Post; each response is a JSON element with a status and a body, read by the small static
 * helpers. The seeded rows and the activity log are shared by all tests. So each test that depends
 * on last-active order posts the activity it needs through LastActive before it reads.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Auth.API.Models;

namespace Auth.API.Tests;

/// <summary>
/// Issue 8: user lists, search and seller views. The users live in a dedicated application (App,
/// its row gives the core stand-in's address) so lists and counts are exact; the app-3 role checks
/// use role ids no seeded row has (the core stand-in reads them from the token); app 23 orders its
/// customers by the core service and needs no row.
/// </summary>
[Collection("api")]
public class UserListTests(ApiFixture api)
{
    /// <summary>
    /// App and Granted share a value but play different roles: App is an application id and Granted
    /// is a role id given to the viewer in app 3. Refused is a role id that never receives a grant.
    /// Ordered is the app whose customer-list order the tests expect to come from the core service.
    /// </summary>
    const int App = 8265, Granted = 8265, Refused = 8266, Ordered = 23;
    /// <summary>
    /// Only one caller at a time may check and fill ids, so the rows are inserted once even if two
    /// tests call Users together.
    /// </summary>
    static readonly SemaphoreSlim gate = new(1, 1);
    /// <summary>
    /// Null until seeding succeeds, then maps each key of the users dictionary to its database id.
    /// It is static, so every test in the process shares it.
    /// </summary>
    static Dictionary<string, int> ids;
    /// <summary>
    /// Today is midnight of the run day and Noon is the default join time. Several asserts compare
    /// API dates against these exact values.
    /// </summary>
    static readonly DateTime Today = DateTime.Today, Noon = DateTime.Today.AddHours(12);

    /// <summary>
    /// Inserts the set-up rows once. No route makes users with these fields (past join dates,
    /// registration numbers in any app, tester flags, cities, images), so they go in through the db.
    /// </summary>
    async Task<Dictionary<string, int>> Users()
    {
        // The semaphore is taken before the null check, so a second caller waits and then returns
        // the cached ids. If seeding throws, finally still releases the semaphore and ids stays
        // null.
        await gate.WaitAsync();
        try
        {
            if (ids != null) return ids;
            User U(string name, int type, string phone, int app = App, bool active = true, DateTime? created = null, string reg = null,
                int? occ = null, DateTime? dob = null, int city = 260, int town = 27, int? role = null, bool tester = false) => new User
            {
                Name = name, UserTypeId = type, PhoneNo = phone, Email = phone.Replace("-", "") + "@users.test", ApplicationConfigId = app,
                IsActive = active, CreatedDate = created ?? Noon, UniqueId = reg, OccupationId = occ, DateOfBirth = dob, CityId = city,
                TownshipId = town, CustomizeRoleId = role, RoleId = type == 3 ? null : 1, IsTester = tester, LoginMethod = "email", Address = name + " Road"
            };
            // Bo joined yesterday at 09:00 and Daw at a fixed earlier time, so they fall outside
            // today's counts. Bo's phone keeps a dash so that the searches can show dashes are
            // ignored. The row under "tester" does not set the tester flag, which only s3 sets.
            // Even so, the tests expect it to be hidden from customer lists and counts unless that
            // user is the caller.
            var users = new Dictionary<string, User>
            {
                ["aye"] = U("Users Test Aye", 3, "09265000001", reg: "UT-001", occ: 1, dob: new DateTime(1990, 5, 14)),
                ["bo"] = U("Users Test Bo", 3, "09-265000002", created: Today.AddDays(-1).AddHours(9), reg: "UT-002", occ: 2, dob: new DateTime(1985, 5, 20), city: 104, town: 51),
                ["cho"] = U("Users Test Cho", 3, "09265000003", active: false, reg: "UT-003", occ: 1),
                ["daw"] = U("Users Test Daw", 3, "09265000005", created: new DateTime(2024, 3, 5, 10, 0, 0), reg: "UT-005", occ: 1, dob: new DateTime(1992, 8, 14)),
                ["tester"] = U("norberatest Users", 3, "09265000004", reg: "UT-004", occ: 1),
                ["s1"] = U("Users Test Seller One", 2, "09265000011", role: 3),
                ["s2"] = U("Users Test Seller Two", 2, "09265000012", role: 3),
                ["s3"] = U("norberatest Users Seller", 2, "09265000013", tester: true),
                ["viewer"] = U("Users Test Viewer", 1, "09265000031", app: 3, role: Granted),
                ["stranger"] = U("Users Test Stranger", 1, "09265000032", app: 3, role: Refused),
                ["seller3"] = U("Users Test Seller Three", 2, "09265000033", app: 3, role: 4),
                ["o1"] = U("Users Test Order One", 3, "09265000041", app: Ordered),
                ["o2"] = U("Users Test Order Two", 3, "09265000042", app: Ordered),
            };
            // Cho's phone is cleared only after U has run, because U calls Replace on the phone
            // and builds the e-mail from it.
            users["cho"].PhoneNo = null;   // signed up by e-mail
            // The first SaveChanges assigns the user ids. The image rows need those ids, so the
            // two saves must happen in this order.
            api.Db(ctx =>
            {
                // The API reaches the core service for this app through ApiUrl, which points at
                // the same host and port as Stub.
                ctx.ApplicationConfig.Add(new ApplicationConfig { Id = App, Name = "Users Test Shop", ApiUrl = "http://127.0.0.1:5100/core/", DailySMSLimitCount = 10 });
                ctx.User.AddRange(users.Values);
                ctx.SaveChanges();
                // Only Aye, Bo and Seller One get images, and Bo gets no mini picture. The
                // image-filtered searches later return exactly these rows, and Bo's full picture
                // is returned where a mini one is missing.
                foreach (var key in new[] { "aye", "bo", "s1" })
                    ctx.UserImage.Add(new UserImage { UserId = users[key].Id, Url = $"{Stub}/img/{key}.png", MiniUrl = key == "bo" ? null : $"{Stub}/img/{key}_mini.png", CreatedDate = Noon });
                return ctx.SaveChanges();
            });
            // The cache is set as the last step inside the lock, so callers never see ids before
            // both saves have succeeded.
            return ids = users.ToDictionary(x => x.Key, x => x.Value.Id);
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// The image URLs are built from this base and compared verbatim in the asserts.
    /// </summary>
    const string Stub = "http://127.0.0.1:5100";
    static int Status(JsonElement r) => r.GetProperty("status").GetInt32();
    static JsonElement Body(JsonElement r) => r.GetProperty("body");
    /// <summary>
    /// JSON null becomes C# null. Any other value goes through ToString, so numbers come back as
    /// text.
    /// </summary>
    static string Str(JsonElement e, string name) => e.GetProperty(name).ValueKind == JsonValueKind.Null ? null : e.GetProperty(name).ToString();
    static List<string> Col(JsonElement list, string name = "name") => list.EnumerateArray().Select(x => Str(x, name)).ToList();
    /// <summary>
    /// The ordinal comparer puts upper case before lower case. That is why "Users Test …" names
    /// sort ahead of the lower-case-initial tester names in the expected arrays.
    /// </summary>
    static List<string> Sorted(JsonElement list, string name = "name") => Col(list, name).OrderBy(x => x, StringComparer.Ordinal).ToList();

    /// <summary>
    /// Users is awaited here, so seeding happens before any request. Passing null as who sends the
    /// request without a token.
    /// </summary>
    async Task<JsonElement> Get(string url, string who)
    {
        var u = await Users();
        return await api.Get("api/Auth/" + url, who == null ? null : api.TokenFor(u[who]));
    }

    /// <summary>Tells the core stand-in when a user was last active.</summary>
    async Task LastActive(int userId, DateTime when)
    {
        // The activity goes straight to the core service through api.Stubs. The date uses the
        // sortable "s" format, which has no fraction or offset.
        var request = new HttpRequestMessage(HttpMethod.Post, "/core/api/Miscellaneous/AddOnlineActivitylog") { Content = JsonContent.Create(new { UserId = userId, LastActiveDate = when.ToString("s") }) };
        // EnsureSuccessStatusCode makes a failed write fail the test here, rather than showing up
        // later as a wrong list order.
        request.Headers.Authorization = new("Bearer", "users-test");
        (await api.Stubs.SendAsync(request)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task UserInfo_gives_id_join_date_and_login_type_and_anonymous_callers_the_name_only()
    {
        // Calls Users only to get the seeded ids; the first test to run also triggers the seeding.
        var u = await Users();
        var info = Body(await Get($"getuserinfo?userId={u["aye"]}&applicationConfigId={App}", "s1"));
        Assert.Equal(u["aye"], info.GetProperty("id").GetInt32());
        // The seed default Noon comes back as the join date. Type "Buyer" and login type "Email"
        // come from UserTypeId 3 and LoginMethod "email".
        Assert.Equal(Noon, info.GetProperty("createdDate").GetDateTime());
        Assert.Equal(("UT-001", "Buyer", "Email"), (Str(info, "registrationNo"), Str(info, "type"), Str(info, "loginType")));

        var anonymous = Body(await Get($"GetUserInfoForAnonymous?userId={u["aye"]}&applicationConfigId={App}", null));
        // The anonymous route returns the name but leaves the e-mail null.
        Assert.Equal(("Users Test Aye", null), (Str(anonymous, "name"), Str(anonymous, "email")));

        // Another app's id, or no token, gives nothing.
        Assert.Equal(204, Status(await Get($"getuserinfo?userId={u["aye"]}&applicationConfigId=1", "s1")));
        // The same request without a token is refused with 401.
        Assert.Equal(401, Status(await Get($"getuserinfo?userId={u["aye"]}&applicationConfigId={App}", null)));
    }

    [Fact]
    public async Task UserListByAppConfigId_lists_active_buyers_most_recently_active_first()
    {
        var u = await Users();
        // Bo is marked active one hour ago and Daw three hours ago, so Bo must come first. Aye and
        // the tester row are only checked as a set, because other tests also log activity.
        await LastActive(u["daw"], DateTime.Now.AddHours(-3));
        await LastActive(u["bo"], DateTime.Now.AddHours(-1));
        var list = Body(await Get($"GetUserListByAppConfigId?applicationConfigId={App}", "s1"));
        Assert.Equal(new[] { "Users Test Bo", "Users Test Daw" }, Col(list).Take(2));
        // Cho is missing because the user is inactive, and the sellers are missing because they
        // are not buyers.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo", "Users Test Daw", "norberatest Users" }, Sorted(list));
        Assert.NotNull(Str(list[0], "lastActiveDate"));
    }

    [Fact]
    public async Task CustomerList_filters_by_name_or_phone_id_phone_birthday_and_month_and_pages()
    {
        var u = await Users();
        // The List helper fixes page 1 with size 10 and appends the given filter.
        async Task<JsonElement> List(string query, string who = "s1") => await Get($"GetCustomerList?ApplicationConfigId={App}&PageNumber=1&PageSize=10&{query}", who);

        // Every buyer, active or not, but no tester account unless the caller is one.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo", "Users Test Cho", "Users Test Daw" }, Sorted(Body(await List(""))));
        // When the tester account itself calls, it sees its own row.
        Assert.Contains("norberatest Users", Col(Body(await List("", "tester"))));
        // Unfiltered pages follow the last-active order of all the buyers: each buyer once.
        await LastActive(u["daw"], DateTime.Now.AddHours(-3));
        await LastActive(u["bo"], DateTime.Now.AddHours(-1));
        var pages = new List<string>();
        // With two pages of size 2, the four buyers each appear exactly once, in last-active order
        // with Bo and Daw first. Nothing is repeated or lost across the page break.
        foreach (var n in new[] { 1, 2 }) pages.AddRange(Col(Body(await Get($"GetCustomerList?ApplicationConfigId={App}&PageNumber={n}&PageSize=2", "s1"))));
        Assert.Equal(new[] { "Users Test Bo", "Users Test Daw", "Users Test Aye", "Users Test Cho" }, pages);

        // The name match ignores case. userCount is the number of matches, here 1.
        var byName = Body(await List("Name=users%20test%20b"));
        Assert.Equal(("Users Test Bo", 1), (Str(byName[0], "name"), byName[0].GetProperty("userCount").GetInt32()));
        // The stored phone "09-265000002" matches the plain digits, so dashes on the stored side
        // are ignored.
        Assert.Equal(new[] { "Users Test Bo" }, Col(Body(await List("Name=09265000002"))));       // phone without dashes
        Assert.Equal(new[] { "Users Test Daw" }, Col(Body(await List("Name=09265000005"))));
        Assert.Equal(new[] { "Users Test Cho" }, Col(Body(await List($"UserId={u["cho"]}"))));
        // A query with dashes in other places still finds Bo, so dashes are ignored on both sides.
        Assert.Equal(new[] { "Users Test Bo" }, Col(Body(await List("PhoneNo=092-6500-0002"))));
        // The time part of the birthday query is ignored, and only the day is compared.
        Assert.Equal(new[] { "Users Test Aye" }, Col(Body(await List("SearchbyDateOfBirth=1990-05-14T15:30:00"))));
        // Only the month of the query counts. Aye and Bo were born in that month in other years,
        // while Daw's birthday is in a different month.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo" }, Sorted(Body(await List("SearchbyMonth=2001-05-28"))));
        // When no customer matches, the response is 204 rather than an empty list.
        Assert.Equal(204, Status(await List("Name=nobody")));

        Assert.Equal(4, Body(await Get($"GetCustomerCount?ApplicationConfigId={App}", "s1")).GetProperty("userCount").GetInt32());
        // The tester caller's count rises from 4 to 5 because it includes the tester row.
        Assert.Equal(5, Body(await Get($"GetCustomerCount?ApplicationConfigId={App}", "tester")).GetProperty("userCount").GetInt32());
    }

    [Fact]
    public async Task CustomerList_of_an_ordering_app_keeps_the_order_and_page_of_the_core_service()
    {
        var u = await Users();
        // O2 is marked active more recently than O1, so O2 must lead the core service's order.
        await LastActive(u["o1"], DateTime.Now.AddMinutes(-30));
        await LastActive(u["o2"], DateTime.Now.AddMinutes(-10));
        var first = Body(await Get($"GetCustomerList?ApplicationConfigId={Ordered}&PageNumber=1&PageSize=1", "s1"));
        var second = Body(await Get($"GetCustomerList?ApplicationConfigId={Ordered}&PageNumber=2&PageSize=1", "s1"));
        // With page size 1, page 1 holds O2 and page 2 holds O1, each carrying its last-active
        // date.
        Assert.Equal(new[] { "Users Test Order Two" }, Col(first));
        Assert.Equal(new[] { "Users Test Order One" }, Col(second));
        Assert.NotNull(Str(second[0], "lastActiveDate"));
        // With a Name filter, the assert expects page 2 to still yield Order Two.
        Assert.Equal(new[] { "Users Test Order Two" }, Col(Body(await Get($"GetCustomerList?ApplicationConfigId={Ordered}&PageNumber=2&PageSize=1&Name=Users%20Test%20Order", "s1"))));
    }

    [Fact]
    public async Task BuyerCount_and_buyers_of_today_against_yesterday()
    {
        await Users();
        Assert.Equal(4, Body(await Get($"GetBuyerCount?applicationConfigId={App}", "s1")).GetProperty("count").GetInt32());

        // ByDate posts a period choice for App with the named user's token.
        async Task<JsonElement> ByDate(int choose, string who) => Body(await api.Post("api/Auth/GetBuyerDependOnDate", new { AppConfigId = App, Choose = choose }, api.TokenFor((await Users())[who])));
        Assert.Equal(3, (await ByDate(0, "s1")).GetProperty("customerCount").GetInt32());
        var stable = await ByDate(1, "s1");   // today Aye, yesterday Bo
        // One buyer joined today (Aye) and one yesterday (Bo), so the change is 0 percent and the
        // status is Stable.
        Assert.Equal((1, "Stable", 0), (stable.GetProperty("customerCount").GetInt32(), Str(stable, "percentStatus"), stable.GetProperty("percent").GetInt32()));
        // fromDate is the start of today, at midnight.
        Assert.Equal(Today, stable.GetProperty("fromDate").GetDateTime());
        var up = await ByDate(1, "tester");  // the tester account joined today too
        // The tester caller counts 2 today against 1 yesterday: (2 − 1) / 1 × 100 = 100, so the
        // status is Up.
        Assert.Equal((2, "Up", 100), (up.GetProperty("customerCount").GetInt32(), Str(up, "percentStatus"), up.GetProperty("percent").GetInt32()));

        // Periods are whole days from midnight: in an app of its own for weeks, months and years, a buyer joined a
        // second after midnight on the first and on the last day of this and of the previous period (2 and 2, Stable);
        // in another, one joined in the last instant of yesterday (Down against none today).
        var monday = Today.AddDays(-((7 + (Today.DayOfWeek - DayOfWeek.Monday)) % 7));
        DateTime month = new(Today.Year, Today.Month, 1), year = new(Today.Year, 1, 1);
        // Each app maps to three period starts: the previous one, the current one and the next
        // one.
        var starts = new Dictionary<int, DateTime[]> { [8267] = [monday.AddDays(-7), monday, monday.AddDays(7)],
            [8268] = [month.AddMonths(-1), month, month.AddMonths(1)], [8269] = [year.AddYears(-1), year, year.AddYears(1)] };
        // Buyer makes a minimal active buyer row in the given app with the given join time.
        User Buyer(int app, DateTime joined) => new User { Name = "Users Test Period", UserTypeId = 3, ApplicationConfigId = app, IsActive = true, CreatedDate = joined };
        api.Db(c =>
        {
            // App 8270 has no entry in starts, so it is appended so that its config row exists
            // too.
            foreach (var app in starts.Keys.Append(8270))
                c.ApplicationConfig.Add(new ApplicationConfig { Id = app, Name = "Users Test Period " + app, DailySMSLimitCount = 10 });
            foreach (var (app, p) in starts)
                c.User.AddRange(new[] { p[0], p[1].AddDays(-1), p[1], p[2].AddDays(-1) }.Select(d => Buyer(app, d.AddSeconds(1))));
            // This buyer joined one tick before today's midnight, so it counts as yesterday.
            c.User.Add(Buyer(8270, Today.AddTicks(-1)));
            return c.SaveChanges();
        });
        async Task<JsonElement> Period(int app, int choose) => Body(await api.Post("api/Auth/GetBuyerDependOnDate", new { AppConfigId = app, Choose = choose }, api.TokenFor((await Users())["s1"])));
        // The tuples pair a current-period choice with a previous-period choice: 2 with 5 for
        // weeks, 3 with 6 for months, and 4 with 7 for years.
        foreach (var (app, now, before) in new[] { (8267, 2, 5), (8268, 3, 6), (8269, 4, 7) })
        {
            var (cur, pre) = (await Period(app, now), await Period(app, before));
            // Both periods count 2, so the status is Stable. Each fromDate must be the exact start
            // of its period.
            Assert.Equal((2, "Stable", starts[app][1], 2, starts[app][0]), (cur.GetProperty("customerCount").GetInt32(), Str(cur, "percentStatus"),
                cur.GetProperty("fromDate").GetDateTime(), pre.GetProperty("customerCount").GetInt32(), pre.GetProperty("fromDate").GetDateTime()));
        }
        // One buyer yesterday and none today gives Down.
        Assert.Equal("Down", Str(await Period(8270, 1), "percentStatus"));
    }

    [Fact]
    public async Task AllSellerIds_with_and_without_tester_sellers()
    {
        await Users();
        // Without the flag, every seller of App is returned, including the tester seller s3.
        Assert.Equal(new[] { "Users Test Seller One", "Users Test Seller Two", "norberatest Users Seller" }, Sorted(Body(await Get($"getallselleruserid?applicationConfigId={App}", "s1"))));
        var testers = Body(await Get($"getallselleruserid?applicationConfigId={App}&isGetTesterSeller=true", "s1"));
        // With isGetTesterSeller=true, only s3 is returned, because it is the only seller with the
        // tester flag.
        Assert.Equal(new[] { "norberatest Users Seller" }, Col(testers));
    }

    [Fact]
    public async Task SellerList_and_SellerInfo_tell_online_and_how_long_ago_from_the_core_service()
    {
        var u = await Users();
        // 150 minutes ago is expected to read "2 hours ago", so the count is in whole hours with
        // the remainder dropped.
        var seen = DateTime.Now.AddMinutes(-150);
        await LastActive(u["s1"], seen);
        await LastActive(u["s2"], DateTime.Now);

        var list = Body(await Get($"GetSellerList?applicationConfigId={App}", "s1"));
        // s1 has been inactive longer than s2, so it comes first, and the tester seller is left
        // out.
        Assert.Equal(new[] { "Users Test Seller One", "Users Test Seller Two" }, Col(list));   // longest inactive first, no tester
        Assert.Equal((false, "2 hours ago", "Staff"), (list[0].GetProperty("isActive").GetBoolean(), Str(list[0], "ago"), Str(list[0], "customizeRoleName")));
        // A seller active just now counts as online and has an empty ago text.
        Assert.Equal((true, ""), (list[1].GetProperty("isActive").GetBoolean(), Str(list[1], "ago")));

        var info = Body(await Get($"GetSellerInfo?userId={u["s1"]}&applicationConfigId={App}", "s1"));
        Assert.Equal((false, "2 hours ago", "Admin"), (info.GetProperty("isActive").GetBoolean(), Str(info, "ago"), Str(info, "roleName")));
        // Both sides go through the "s" format that LastActive sent, so the comparison is at
        // whole-second precision.
        Assert.Equal(seen.ToString("s"), info.GetProperty("lastActiveDate").GetDateTime().ToString("s"));
        var online = Body(await Get($"GetSellerInfo?userId={u["s2"]}&applicationConfigId={App}", "s1"));
        Assert.Equal((true, ""), (online.GetProperty("isActive").GetBoolean(), Str(online, "ago")));
        // Seller info for a buyer is refused with 204.
        Assert.Equal(204, Status(await Get($"GetSellerInfo?userId={u["aye"]}&applicationConfigId={App}", "s1")));   // a buyer
    }

    [Fact]
    public async Task SellerList_and_SellerInfo_of_app_3_need_the_role_allowed_by_the_core_service()
    {
        var u = await Users();
        // This grants the View action on UserAccount to role Granted in the core service. The
        // viewer, whose role is Granted, may then read app 3's sellers.
        var grant = await api.Stubs.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/core/api/RoleAuthentication/UpdateRoleAuthentication/")
        {
            Content = JsonContent.Create(new { RoleId = Granted, Settings = new[] { new { ModuleName = "UserAccount", ActionName = "View", IsAllowed = true } } }),
            Headers = { Authorization = new("Bearer", "users-test") }
        });
        // If the grant fails, the test stops here instead of failing later on misleading 401s.
        grant.EnsureSuccessStatusCode();

        var list = await Get("GetSellerList?applicationConfigId=3", "viewer");
        Assert.Equal(200, Status(list));
        Assert.Contains("Users Test Seller Three", Col(Body(list)));
        var info = Body(await Get($"GetSellerInfo?userId={u["seller3"]}&applicationConfigId=3", "viewer"));
        Assert.Equal("Users Test Seller Three", Str(info, "name"));

        foreach (var url in new[] { "GetSellerList?applicationConfigId=3", $"GetSellerInfo?userId={u["seller3"]}&applicationConfigId=3" })
        {
            var refused = await Get(url, "stranger");
            // The stranger's role was never granted anything. Both routes answer 401 with the bare
            // string "Unauthorized" as the body.
            Assert.Equal((401, "Unauthorized"), (Status(refused), Body(refused).GetString()));
        }
    }

    [Fact]
    public async Task Searches_by_name_registration_number_and_occupation_find_active_users_of_the_app()
    {
        var u = await Users();
        var byName = Body(await Get($"searchuserbyname?name=Users%20Test&applicationConfigId={App}", "s1"));
        // Cho is inactive, the tester rows' names do not contain the phrase, and app-3 users
        // belong to another app, so only these five are found.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo", "Users Test Daw", "Users Test Seller One", "Users Test Seller Two" }, Sorted(byName));
        // A numeric name is matched against the user id.
        Assert.Contains("Users Test Daw", Col(Body(await Get($"searchuserbyname?name={u["daw"]}&applicationConfigId={App}", "s1"))));   // by id

        var byReg = Body(await Get($"SearchUserByRegNo?RegNo=UT-001&applicationConfigId={App}", "s1"));
        // The url field holds the mini picture when one exists.
        Assert.Equal(("Users Test Aye", "UT-001", $"{Stub}/img/aye_mini.png"), (Str(byReg[0], "name"), Str(byReg[0], "registrationNo"), Str(byReg[0], "url")));
        // Cho's registration number finds nothing because Cho is inactive.
        Assert.Empty(Body(await Get($"SearchUserByRegNo?RegNo=UT-003&applicationConfigId={App}", "s1")).EnumerateArray());   // inactive
        // The right registration number under another app finds nothing.
        Assert.Empty(Body(await Get("SearchUserByRegNo?RegNo=UT-001&applicationConfigId=1", "s1")).EnumerateArray());

        var byOccupation = Body(await Get($"SearchUserByOccupationId?OccupationId=1&applicationConfigId={App}", "s1"));
        // Occupation 1 is set on Aye, Cho, Daw and the tester row; inactive Cho drops out.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Daw", "norberatest Users" }, Sorted(byOccupation));
    }

    [Fact]
    public async Task Search_and_SearchUserByFieldName_filter_users_with_images_and_name_their_city()
    {
        var u = await Users();
        var token = api.TokenFor(u["s1"]);
        var buyers = Body(await api.Post("api/Auth/SearchUser", new { appConfigId = App, page = 1, count = 10, Name = "Users Test" }, token));
        // Only Aye and Bo come back, which are exactly the buyer rows that have an image.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo" }, Sorted(buyers));
        // Of the two ids, only Bo has an image. Its city and township ids are returned as names.
        var bo = Body(await api.Post("api/Auth/SearchUser", new { appConfigId = App, page = 1, count = 10, ids = $"{u["bo"]},{u["daw"]}" }, token))[0];
        Assert.Equal(("Users Test Bo", "Mandalay", "Chanayethazan"), (Str(bo, "name"), Str(bo, "city"), Str(bo, "township")));
        // Page 2 with count 1 returns exactly one of the two matches.
        Assert.Single(Body(await api.Post("api/Auth/SearchUser", new { appConfigId = App, page = 2, count = 1, Name = "Users Test" }, token)).EnumerateArray());
        // A join time three hours after Noon still matches Aye, so only the join day is compared.
        var joined = Body(await api.Post("api/Auth/SearchUser", new { appConfigId = App, page = 1, count = 10, occupationId = 1, JoinDate = Noon.AddHours(3) }, token));
        Assert.Equal(new[] { "Users Test Aye" }, Col(joined));

        var all = Body(await api.Post("api/Auth/SearchUserByFieldName", new { appConfigId = App, Name = "Users Test" }, token));
        // The three rows returned here are exactly the users with images, both buyers and sellers.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo", "Users Test Seller One" }, Sorted(all));
        var byPhone = Body(await api.Post("api/Auth/SearchUserByFieldName", new { appConfigId = App, phNo = "09265000011" }, token))[0];
        Assert.Equal(("Users Test Seller One", "Yangon", "Kamayut"), (Str(byPhone, "name"), Str(byPhone, "city"), Str(byPhone, "township")));
        // The registration number matches on a part of it. Combined with occupation 2, that leaves
        // only Bo.
        var byReg = Body(await api.Post("api/Auth/SearchUserByFieldName", new { appConfigId = App, RegistrationNo = "UT-00", occupationId = 2 }, token));
        Assert.Equal(new[] { "Users Test Bo" }, Col(byReg));
        // Daw joined on this day but has no image, so the result is empty.
        Assert.Empty(Body(await api.Post("api/Auth/SearchUserByFieldName", new { appConfigId = App, JoinDate = new DateTime(2024, 3, 5) }, token)).EnumerateArray());
    }

    [Fact]
    public async Task Occupations_and_registration_numbers()
    {
        await Users();
        var occupations = Body(await Get($"GetOccupation?applicationConfigId={App}", "s1"));
        Assert.Contains("Teacher", Col(occupations));
        // This route works without a token. UT-003 is missing because Cho is inactive.
        Assert.Equal(new[] { "UT-001", "UT-002", "UT-004", "UT-005" }, Sorted(Body(await Get($"GetRegistrationNo?applicationConfigId={App}", null)), "registrationNo"));
    }

    [Fact]
    public async Task MultiUser_by_ids_and_by_paging_and_current_users_of_this_month()
    {
        var u = await Users();
        var multi = Body(await Get($"getmultiuser?ids={u["aye"]},{u["bo"]},{u["cho"]}&applicationConfigId={App}", "s1"));
        // Cho is dropped as inactive unless isShowAllUser is set, as the next assert shows.
        Assert.Equal(new[] { "Users Test Aye", "Users Test Bo" }, Sorted(multi));
        var bo = multi.EnumerateArray().Single(x => Str(x, "name") == "Users Test Bo");
        Assert.Equal(($"{Stub}/img/bo.png", "Mandalay", "Chanayethazan"), (Str(bo, "url"), Str(bo, "city"), Str(bo, "township")));   // no mini picture: the full one
        Assert.Equal(3, Body(await Get($"getmultiuser?ids={u["aye"]},{u["bo"]},{u["cho"]}&applicationConfigId={App}&isShowAllUser=true", "s1")).GetArrayLength());

        // The four ids are paged two at a time. totalCount reports the size of the whole filtered
        // set, not just the page.
        var paging = $"getmultiuserbypaging?Ids={u["aye"]},{u["bo"]},{u["daw"]},{u["tester"]}&ApplicationConfigId={App}&PageSize=2&PageNumber=";
        var page2 = Body(await Get(paging + 2, "s1"));
        // For s1 the tester row is hidden, so 3 users remain and page 2 holds just one.
        Assert.Equal((1, 3), (page2.GetArrayLength(), page2[0].GetProperty("totalCount").GetInt32()));
        // The tester caller sees all 4 users.
        Assert.Equal(4, Body(await Get(paging + 1, "tester"))[0].GetProperty("totalCount").GetInt32());

        var current = Body(await Get($"GetCurrentUser?ids={u["aye"]},{u["daw"]}&applicationConfigId={App}", "s1"));
        // Of Aye and Daw, only Aye is returned, because Daw joined at an earlier fixed time.
        Assert.Equal(("Users Test Aye", "Yangon", "Kamayut"), (Str(current.EnumerateArray().Single(), "name"), Str(current[0], "city"), Str(current[0], "township")));
    }

    [Fact]
    public async Task MOEBuyers_page_newest_first_with_city_names_and_count()
    {
        await Users();
        // Page 2 of size 2 is expected to hold Bo and then Daw, the older joiners. count is the
        // number of items on this page.
        var page = Body(await Get($"GetMOEBuyer?page=2&count=2&applicationConfigId={App}", "s1"));
        var list = page.GetProperty("userList");
        Assert.Equal(new[] { "Users Test Bo", "Users Test Daw" }, Col(list));
        Assert.Equal(2, page.GetProperty("count").GetInt32());
        Assert.Equal((104, "Mandalay", 51, "Chanayethazan"), (list[0].GetProperty("cityId").GetInt32(), Str(list[0], "city"), list[0].GetProperty("townshipId").GetInt32(), Str(list[0], "township")));
        // The body is a bare JSON string, not an object, so it is read with GetString.
        Assert.Equal("4", Body(await Get($"GetMOEBuyerCount?applicationConfigId={App}", "s1")).GetString());   // a bare number
    }

    [Fact]
    public async Task Favourite_on_and_off_keeps_one_row_and_Users_and_UserNames_filter_sort_and_page()
    {
        var u = await Users();
        var token = api.TokenFor(u["s1"]);
        // The favourite is switched on, off and on again, and each call must return statusCode
        // 200.
        foreach (var fav in new[] { true, false, true })
            Assert.Equal(200, Body(await api.Post($"api/Auth/UpdateIsFav?sellerID={u["s1"]}&userID={u["bo"]}&isFav={fav}", null, token)).GetProperty("statusCode").GetInt32());
        var rows = api.Db(c => c.UserFav.Where(x => x.UserId == u["bo"]).ToList());
        // Toggling updates a single row instead of adding new ones. The row ends favourited,
        // tagged with App, and marked as updated by the seller.
        Assert.Equal((App, true, u["s1"]), (rows.Single().ApplicationConfigId, rows[0].IsFavorited, rows[0].UpdatedBy));
        // Cho is inactive, so favouriting Cho returns 404.
        Assert.Equal(404, Body(await api.Post($"api/Auth/UpdateIsFav?sellerID={u["s1"]}&userID={u["cho"]}&isFav=true", null, token)).GetProperty("statusCode").GetInt32());

        // GetUsers is called with page size 3 and the name filter "Users Test", which matches 5
        // active users.
        async Task<JsonElement> List(string query, string who = "s1") => await Get("GetUsers?PageNumber=1&PageSize=3&UsersFilter.Name=Users%20Test" + query, who);
        var byName = Body(await List("&OrderBy=4"));
        // With OrderBy=4, the first page holds the three names that come last in descending order.
        Assert.Equal(new[] { "Users Test Seller Two", "Users Test Seller One", "Users Test Daw" }, Col(byName.GetProperty("users"), "userName"));
        Assert.Equal((5, 3, 1), (byName.GetProperty("totalItems").GetInt32(), byName.GetProperty("pageItems").GetInt32(), byName.GetProperty("pageNumber").GetInt32()));
        Assert.Equal("Users Test Daw", Col(Body(await List("&OrderBy=1")).GetProperty("users"), "userName")[0]);
        // OrderBy=0 returns all 5 users on a single page.
        Assert.Equal(5, Body(await List("&OrderBy=0")).GetProperty("pageItems").GetInt32());   // no known order: no paging
        var favourites = Body(await List("&OrderBy=2&UsersFilter.IsFavorite=true")).GetProperty("users");
        // Bo is the only favourite, left on by the toggles above.
        Assert.Equal(("Users Test Bo", true), (Str(favourites.EnumerateArray().Single(), "userName"), favourites[0].GetProperty("isFavorite").GetBoolean()));
        // The SurveyDate filter matches Daw's join time.
        Assert.Equal(new[] { "Users Test Daw" }, Col(Body(await List("&OrderBy=1&UsersFilter.SurveyDate=2024-03-05T10:00:00")).GetProperty("users"), "userName"));

        var names = Body(await Get("GetUserNameList?UserName=Users%20Test%20Seller", "s1")).GetProperty("userNames");
        Assert.Equal(new[] { "Users Test Seller One", "Users Test Seller Two" }, names.EnumerateArray().Select(x => x.GetString()).OrderBy(x => x));

        // Only sellers may use these three.
        Assert.Equal(401, Status(await List("&OrderBy=1", "aye")));
        Assert.Equal(401, Status(await Get("GetUserNameList?UserName=Users", "aye")));
        Assert.Equal(401, Status(await api.Post($"api/Auth/UpdateIsFav?sellerID={u["aye"]}&userID={u["bo"]}&isFav=false", null, api.TokenFor(u["aye"]))));
    }
}
