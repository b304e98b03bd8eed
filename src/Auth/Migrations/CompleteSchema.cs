/*
 * Builds the SQLite tables that this step adds and seeds reference rows, both into those new
 * tables and into tables that must already exist before it runs. Up creates eighteen tables, each
 * keyed by an auto-incrementing integer Id. The database enforces only one relationship: a
 * restricting foreign key from UserReasonForDelete to ReasonForDeleteUser, backed by an index.
 * Every other ...Id column is a plain integer that the database never checks against another
 * table. Down drops the same eighteen tables, dropping the dependent UserReasonForDelete before
 * the ReasonForDeleteUser table it points at.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Auth.Migrations
{
    /// <summary>
    /// Creates the tables of AuthContext that InitialCreate does not, with the model's HasData rows
    /// and the reference rows the code reads.
    /// </summary>
    public partial class CompleteSchema : Migration
    {
        /// <summary>
        /// Up runs in three stages: every CreateTable call, then inserts and the one index for the
        /// new tables, then the seed inserts after the marker. Every insert supplies explicit Ids,
        /// so running Up twice on one database would hit primary key conflicts. EF Core records
        /// applied migrations in its history table and does not run them again.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table created here follows one pattern. Id is an INTEGER primary key with
            // SQLite AUTOINCREMENT, so generated ids only grow and are not reused after deletes.
            // Bool columns are stored as INTEGER 0/1 and DateTime columns as TEXT, because SQLite
            // has no native types for them. CreatedBy and CreatedDate are NOT NULL while UpdatedBy
            // and UpdatedDate are nullable, so an insert must give both Created values and an
            // unedited row keeps the Updated pair null. ApplicationInfo gets no seed rows.
            migrationBuilder.CreateTable(
                name: "ApplicationInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    AndroidDownLoadLink = table.Column<string>(type: "TEXT", nullable: true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IOSDownLoadLink = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    PhoneNo = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApplicationInfo", x => x.Id);
                });
            // In this table the column that holds a shop's ApplicationConfig Id is named
            // ApplicationCofigId, not ApplicationConfigId as in the other tables. The seed below
            // uses that exact name, and any query against this table has to use it too.
            // TotalAmtForFreeDeliFee is TEXT, so the seeded amounts are strings, not numbers.
            migrationBuilder.CreateTable(
                name: "ApplicationSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApkLink = table.Column<string>(type: "TEXT", nullable: true),
                    AppStoreLink = table.Column<string>(type: "TEXT", nullable: true),
                    AppVersion = table.Column<string>(type: "TEXT", nullable: true),
                    ApplicationCofigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CategoryLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    ColorCatalog = table.Column<string>(type: "TEXT", nullable: true),
                    Delivery = table.Column<string>(type: "TEXT", nullable: true),
                    IOSVersion = table.Column<string>(type: "TEXT", nullable: true),
                    IsChargesForExtraWeight = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsControlSetting = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsMemberpoint = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsShowBannerSetting = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsShowSoldListCount = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsShowWishListCount = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsUsedAutoVerify = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsUsedOrderEditor = table.Column<bool>(type: "INTEGER", nullable: false),
                    Phase2 = table.Column<bool>(type: "INTEGER", nullable: false),
                    PointTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Promotion = table.Column<string>(type: "TEXT", nullable: true),
                    SellerAndroidVersion = table.Column<string>(type: "TEXT", nullable: true),
                    TotalAmtForFreeDeliFee = table.Column<string>(type: "TEXT", nullable: true),
                    WebsiteUrl = table.Column<string>(type: "TEXT", nullable: true),
                    iosLink = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApplicationSetting", x => x.Id);
                });
            // Config_SocialMedia has no shop column, so its rows are shared by every shop.
            // SocialMedia rows refer to it by value through Config_SocialMediaId. SeqNo is TEXT,
            // so ordering by it compares strings: "10" would sort before "2".
            migrationBuilder.CreateTable(
                name: "Config_SocialMedia",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ImgUrl = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    SeqNo = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Config_SocialMedia", x => x.Id);
                });
            // Config_VerificationCode holds one row of verification limits per shop, reached
            // through ApplicationConfigId. LimitPerDay and DuationMinute are NOT NULL integers
            // under those exact names, so every insert must supply both.
            migrationBuilder.CreateTable(
                name: "Config_VerificationCode",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    DuationMinute = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    LimitPerDay = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Config_VerificationCode", x => x.Id);
                });
            // CustomizeRole marks removal with IsDeleted rather than IsActive. Each row carries
            // ApplicationConfigId, so the same role name can appear once per shop, as the seed
            // below shows.
            migrationBuilder.CreateTable(
                name: "CustomizeRole",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomizeRole", x => x.Id);
                });
            // DailySMSCount requires Count and LatestDateTime on every row. No unique constraint
            // exists on ApplicationConfigId, so the database accepts several rows for one shop;
            // keeping one row per shop is left to whatever writes here.
            migrationBuilder.CreateTable(
                name: "DailySMSCount",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    Count = table.Column<int>(type: "INTEGER", nullable: false),
                    LatestDateTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DailySMSCount", x => x.Id);
                });
            // FCMKey keeps a sender id and a token key for the buyer side and for the seller side
            // of a shop, all nullable TEXT.
            migrationBuilder.CreateTable(
                name: "FCMKey",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    Sender_Id_Buyer = table.Column<string>(type: "TEXT", nullable: true),
                    Sender_Id_Seller = table.Column<string>(type: "TEXT", nullable: true),
                    Token_Key_Buyer = table.Column<string>(type: "TEXT", nullable: true),
                    Token_Key_Seller = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FCMKey", x => x.Id);
                });
            // ReasonForDeleteUser is created ahead of UserReasonForDelete, whose foreign key names
            // this table and its Id column as principal.
            migrationBuilder.CreateTable(
                name: "ReasonForDeleteUser",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Text = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReasonForDeleteUser", x => x.Id);
                });
            // SendingActionType has Created audit columns but no Updated pair and no shop column,
            // so its action names are shared by every shop.
            migrationBuilder.CreateTable(
                name: "SendingActionType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActionName = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SendingActionType", x => x.Id);
                });
            // SendingSetting pairs a shop (ApplicationConfigId) with an action
            // (SendingActionTypeId) and holds IsSendEmail and IsSendSMS switches. Neither link is
            // a foreign key, so the database accepts ids that match no row.
            migrationBuilder.CreateTable(
                name: "SendingSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSendEmail = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSendSMS = table.Column<bool>(type: "INTEGER", nullable: false),
                    SendingActionTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SendingSetting", x => x.Id);
                });
            // SocialMedia stores a per-shop ActionUrl for one entry of Config_SocialMedia, linked
            // by value through Config_SocialMediaId.
            migrationBuilder.CreateTable(
                name: "SocialMedia",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActionUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    Config_SocialMediaId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SocialMedia", x => x.Id);
                });
            // UserFav keeps IsFavorited separate from IsActive. UserId and ApplicationConfigId are
            // plain integers without constraints.
            migrationBuilder.CreateTable(
                name: "UserFav",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFavorited = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserFav", x => x.Id);
                });
            // UserPhoneVerify has no shop column and no Updated pair. PhoneNo is nullable, while
            // IsVerified must always be set.
            migrationBuilder.CreateTable(
                name: "UserPhoneVerify",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsVerified = table.Column<bool>(type: "INTEGER", nullable: false),
                    PhoneNo = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserPhoneVerify", x => x.Id);
                });
            // UserSpecialDay requires SpecialDate on every row; Description is optional.
            migrationBuilder.CreateTable(
                name: "UserSpecialDay",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    SpecialDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSpecialDay", x => x.Id);
                });
            // UserSurveyAnswer has no shop column and no IsActive. Its QuestionId matches
            // UserSurveyQuestion.Id only by value, and AnswerId is a separate column from Id.
            migrationBuilder.CreateTable(
                name: "UserSurveyAnswer",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AnswerDetail = table.Column<string>(type: "TEXT", nullable: true),
                    AnswerId = table.Column<int>(type: "INTEGER", nullable: false),
                    QuestionId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSurveyAnswer", x => x.Id);
                });
            // UserSurveyQuestion is scoped per shop through ApplicationConfigId, with IsActive to
            // hide a question.
            migrationBuilder.CreateTable(
                name: "UserSurveyQuestion",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    QuestionDetail = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSurveyQuestion", x => x.Id);
                });
            // UserSurveyRecord stores one answer per row: the user, the shop, QuestionId, AnswerId
            // and free text in AnswerDetail.
            migrationBuilder.CreateTable(
                name: "UserSurveyRecord",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AnswerDetail = table.Column<string>(type: "TEXT", nullable: true),
                    AnswerId = table.Column<int>(type: "INTEGER", nullable: false),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    QuestionId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSurveyRecord", x => x.Id);
                });
            // UserReasonForDelete dates its rows with CreatedDateTime, not CreatedDate as most
            // other tables do.
            migrationBuilder.CreateTable(
                name: "UserReasonForDelete",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    ReasonForDeleteUserId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserReasonForDelete", x => x.Id);
                    // With Restrict, deleting a ReasonForDeleteUser row fails while any
                    // UserReasonForDelete row still names it. Switching the reason off through
                    // IsActive avoids that error.
                    table.ForeignKey(
                        name: "FK_UserReasonForDelete_ReasonForDeleteUser_ReasonForDeleteUserId",
                        column: x => x.ReasonForDeleteUserId,
                        principalTable: "ReasonForDeleteUser",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
            // Seeds six active reasons with Ids 1 to 6. Under AUTOINCREMENT, SQLite remembers the
            // largest id inserted, so the next reason added without an Id gets 7.
            migrationBuilder.InsertData(
                table: "ReasonForDeleteUser",
                columns: new[] { "Id", "IsActive", "Text" },
                values: new object[,]
                {
                    { 1, true, "I spend too much time on this application." },
                    { 2, true, "This app doesn't have any fun to use." },
                    { 3, true, "My account was hacked." },
                    { 4, true, "Because of my personal issues." },
                    { 5, true, "I don't feel safe using this app." },
                    { 6, true, "Other, please explain furter." }
                });
            // Seeds eight active action types, Ids 1 to 8. All of them have CreatedBy 1 and the
            // same CreatedDate, built with DateTimeKind.Unspecified and therefore stored as TEXT
            // without an offset. The SendingSetting seed below refers only to Id 1.
            migrationBuilder.InsertData(
                table: "SendingActionType",
                columns: new[] { "Id", "ActionName", "CreatedBy", "CreatedDate", "IsActive" },
                values: new object[,]
                {
                    { 1, "ForgotPasswordBuyer", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 2, "ForgotPasswordSeller", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 3, "ResendCode", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 4, "RegistrationBuyer", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 5, "RegistrationSeller", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 6, "ChangeUserAddress", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 7, "ChangePhoneNumber", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true },
                    { 8, "UpdatePhoneNumberInShoppingCart", 1, new DateTime(2022, 8, 12, 2, 51, 7, 740, DateTimeKind.Unspecified), true }
                });
            // SQLite does not index foreign key columns on its own. Without this index, each
            // lookup by reason, and each check when a reason is deleted, would scan
            // UserReasonForDelete. It must come after that table is created.
            migrationBuilder.CreateIndex(
                name: "IX_UserReasonForDelete_ReasonForDeleteUserId",
                table: "UserReasonForDelete",
                column: "ReasonForDeleteUserId");

            // Seed data begins
            // Reference rows that the code reads and no route creates.
            migrationBuilder.InsertData(
                table: "UserType",
                columns: new[] { "Id", "Name", "Description" },
                values: new object[,]
                {
                    { 1, "Admin", "Administrator of an application" },
                    { 2, "Seller", "Seller of an application" },
                    { 3, "Buyer", "Buyer of an application" }
                });

            // UserType above, Role, ApplicationConfig, Occupation, EmailTemplate, MessageTemplate,
            // APIKey and AppVersion are not created in this Up. They must already exist with these
            // columns when Up runs, or the insert fails and the migration stops. Role gets Admin
            // as Id 1 and Staff as Id 2.
            migrationBuilder.InsertData(
                table: "Role",
                columns: new[] { "Id", "RoleName" },
                values: new object[,]
                {
                    { 1, "Admin" },
                    { 2, "Staff" }
                });

            // Seeds three shops with Ids 1 to 3; the ApplicationConfigId values in the rows below
            // refer to these. Shop 1 has IsMemberpoint, IsSoldCount and IsWishList all true, shop
            // 2 has all three false, and shop 3 has only IsMemberpoint. All three have
            // DailySMSLimitCount 100, and ProjectVersion is 1, 1 and 2.
            migrationBuilder.InsertData(
                table: "ApplicationConfig",
                columns: new[] { "Id", "Name", "Description", "ApiUrl", "PhoneNumber", "DailySMSLimitCount", "IsMemberpoint", "IsSoldCount", "IsWishList", "ProjectVersion", "LogoUrl", "PrimaryColor", "SecondaryColor", "AccentColor", "MobileBannerSize", "MobileADSize", "WebBannerSize", "WebADSize" },
                values: new object[,]
                {
                    { 1, "Shop One", "First shop", "http://127.0.0.1:5100/core/", "09250000100", 100, true, true, true, 1, "http://127.0.0.1:5100/_public/img/logo1.png", "#1565C0", "#FFFFFF", "#FF9800", "1080x400", "1080x200", "1920x400", "1920x200" },
                    { 2, "Shop Two", "Shop with registration numbers", "http://127.0.0.1:5100/core/", "09250000200", 100, false, false, false, 1, "http://127.0.0.1:5100/_public/img/logo2.png", "#2E7D32", "#FFFFFF", "#FFC107", "1080x400", "1080x200", "1920x400", "1920x200" },
                    { 3, "Shop Three", "Shop whose admin routes ask the core backend", "http://127.0.0.1:5100/core/", "09250000300", 100, true, false, false, 2, "http://127.0.0.1:5100/_public/img/logo3.png", "#6A1B9A", "#FFFFFF", "#00BCD4", "1080x400", "1080x200", "1920x400", "1920x200" }
                });

            // Shop 1 gets role Ids 1 and 3, shop 3 gets Ids 2 and 4, and shop 2 gets none. Because
            // the Ids interleave, a shop's roles cannot be found by an Id range; filter on
            // ApplicationConfigId instead. All four rows have IsDeleted false.
            migrationBuilder.InsertData(
                table: "CustomizeRole",
                columns: new[] { "Id", "ApplicationConfigId", "Name", "IsDeleted", "CreatedBy", "CreatedDate" },
                values: new object[,]
                {
                    { 1, 1, "Super Admin", false, 1, new DateTime(2022, 1, 1) },
                    { 2, 3, "Super Admin", false, 1, new DateTime(2022, 1, 1) },
                    { 3, 1, "Staff", false, 1, new DateTime(2022, 1, 1) },
                    { 4, 3, "Staff", false, 1, new DateTime(2022, 1, 1) }
                });

            // Seeds three occupations, Ids 1 to 3. This insert has no shop column, so the rows
            // serve every shop.
            migrationBuilder.InsertData(
                table: "Occupation",
                columns: new[] { "Id", "Name", "Description", "CreatedDate" },
                values: new object[,]
                {
                    { 1, "Teacher", "Teaches at a school", new DateTime(2022, 1, 1) },
                    { 2, "Engineer", "Builds and keeps machines", new DateTime(2022, 1, 1) },
                    { 3, "Doctor", "Treats patients", new DateTime(2022, 1, 1) }
                });

            // Email bodies use brace placeholders: {username}, {enter} and {accessCode}. The
            // ActionName values here (ResetPassword, ResendCode, RegistrationPassword,
            // ChangeAddress) are not the same strings as the SendingActionType names such as
            // ForgotPasswordBuyer, so a direct string match between the two tables finds nothing.
            migrationBuilder.InsertData(
                table: "EmailTemplate",
                columns: new[] { "Id", "ActionName", "Subject", "Body" },
                values: new object[,]
                {
                    { 1, "ResetPassword", "Your password reset code", "Hello {username},{enter}Your code to reset the password is {accessCode}." },
                    { 2, "ResendCode", "Your verification code", "Hello {username},{enter}Your verification code is {accessCode}." },
                    { 3, "RegistrationPassword", "Welcome", "Hello {username},{enter}Your code to finish the registration is {accessCode}." },
                    { 4, "ChangeAddress", "Your address change code", "Hello {username},{enter}Your code to change the address is {accessCode}." }
                });

            // Rows 1 to 3 use {ProjectName}, {accessCode} and {clientphone}, while row 4
            // (ChangeNumber) uses only {accessCode}. ResendCode has an email template but no
            // message template, and ChangeNumber has the reverse.
            migrationBuilder.InsertData(
                table: "MessageTemplate",
                columns: new[] { "Id", "ActionName", "Message" },
                values: new object[,]
                {
                    { 1, "ResetPassword", "{ProjectName}: your code is {accessCode}. Help: {clientphone}" },
                    { 2, "RegistrationPassword", "{ProjectName}: your registration code is {accessCode}. Help: {clientphone}" },
                    { 3, "ChangeAddress", "{ProjectName}: your address change code is {accessCode}. Help: {clientphone}" },
                    { 4, "ChangeNumber", "Your code to change the phone number is {accessCode}." }
                });

            // Seeds one row per shop. Here Id equals ApplicationConfigId for all three rows, and
            // each row allows LimitPerDay 5 with DuationMinute 1.
            migrationBuilder.InsertData(
                table: "Config_VerificationCode",
                columns: new[] { "Id", "ApplicationConfigId", "LimitPerDay", "DuationMinute", "IsActive" },
                values: new object[,]
                {
                    { 1, 1, 5, 1, true },
                    { 2, 2, 5, 1, true },
                    { 3, 3, 5, 1, true }
                });

            // Seeds rows only for action type 1 in shops 1 and 3, with both email and SMS switched
            // on. Shop 2, and action types 2 to 8 in any shop, have no row.
            migrationBuilder.InsertData(
                table: "SendingSetting",
                columns: new[] { "Id", "ApplicationConfigId", "SendingActionTypeId", "IsSendEmail", "IsSendSMS", "IsActive", "CreatedBy", "CreatedDate" },
                values: new object[,]
                {
                    { 1, 1, 1, true, true, true, 1, new DateTime(2022, 1, 1) },
                    { 2, 3, 1, true, true, true, 1, new DateTime(2022, 1, 1) }
                });

            // Seeds rows only for shops 1 and 3, and the row with Id 2 belongs to shop 3. A lookup
            // must therefore filter on ApplicationCofigId: looking up Id 3 finds nothing. The two
            // rows differ in IsShowWishListCount, IsShowSoldListCount, IsUsedAutoVerify and
            // Phase2, and share CategoryLevel 2 and PointTypeId 1.
            migrationBuilder.InsertData(
                table: "ApplicationSetting",
                columns: new[] { "Id", "ApplicationCofigId", "WebsiteUrl", "SellerAndroidVersion", "AppVersion", "IOSVersion", "ApkLink", "AppStoreLink", "iosLink", "CategoryLevel", "ColorCatalog", "Delivery", "Promotion", "TotalAmtForFreeDeliFee", "PointTypeId", "IsMemberpoint", "IsShowWishListCount", "IsShowSoldListCount", "IsChargesForExtraWeight", "IsControlSetting", "IsShowBannerSetting", "IsUsedAutoVerify", "IsUsedOrderEditor", "Phase2" },
                values: new object[,]
                {
                    { 1, 1, "http://127.0.0.1:5000/shop1", "1.0.0", "1.0.0", "1.0.0", "http://127.0.0.1:5100/_public/img/apk/shop1.apk", "http://127.0.0.1:5100/_public/img/ios/shop1", "http://127.0.0.1:5100/_public/img/ios/shop1", 2, "default", "standard", "none", "50000", 1, true, true, true, false, false, false, false, false, false },
                    { 2, 3, "http://127.0.0.1:5000/shop3", "1.0.0", "1.0.0", "1.0.0", "http://127.0.0.1:5100/_public/img/apk/shop3.apk", "http://127.0.0.1:5100/_public/img/ios/shop3", "http://127.0.0.1:5100/_public/img/ios/shop3", 2, "default", "standard", "none", "50000", 1, true, false, false, false, false, false, true, false, true }
                });

            // Uses the same pattern as ApplicationSetting: Id 1 belongs to shop 1, Id 2 belongs to
            // shop 3, and shop 2 has no row.
            migrationBuilder.InsertData(
                table: "FCMKey",
                columns: new[] { "Id", "ApplicationConfigId", "Token_Key_Seller", "Sender_Id_Seller", "Token_Key_Buyer", "Sender_Id_Buyer" },
                values: new object[,]
                {
                    { 1, 1, "seller-key-shop1", "1001", "buyer-key-shop1", "1002" },
                    { 2, 3, "seller-key-shop3", "3001", "buyer-key-shop3", "3002" }
                });

            // SeqNo values "1" to "3" are single digits, so string order matches numeric order for
            // now. No SocialMedia rows are seeded, so no shop links to these entries yet.
            migrationBuilder.InsertData(
                table: "Config_SocialMedia",
                columns: new[] { "Id", "Name", "ImgUrl", "SeqNo", "IsActive" },
                values: new object[,]
                {
                    { 1, "Facebook", "http://127.0.0.1:5100/_public/img/social/facebook.png", "1", true },
                    { 2, "Viber", "http://127.0.0.1:5100/_public/img/social/viber.png", "2", true },
                    { 3, "Telegram", "http://127.0.0.1:5100/_public/img/social/telegram.png", "3", true }
                });

            // Seeds two active survey questions, Ids 1 and 2, both for shop 1. Shops 2 and 3 get
            // no questions.
            migrationBuilder.InsertData(
                table: "UserSurveyQuestion",
                columns: new[] { "Id", "ApplicationConfigId", "QuestionDetail", "IsActive" },
                values: new object[,]
                {
                    { 1, 1, "How did you hear about us?", true },
                    { 2, 1, "What do you buy most?", true }
                });

            // Seeds two answers per question: Ids 1 and 2 belong to question 1, and Ids 3 and 4 to
            // question 2. In each of these rows AnswerId equals Id.
            migrationBuilder.InsertData(
                table: "UserSurveyAnswer",
                columns: new[] { "Id", "AnswerId", "QuestionId", "AnswerDetail" },
                values: new object[,]
                {
                    { 1, 1, 1, "From a friend" },
                    { 2, 2, 1, "From social media" },
                    { 3, 3, 2, "Clothes" },
                    { 4, 4, 2, "Food" }
                });

            // A one-dimensional values array uses the InsertData overload that inserts a single
            // row.
            migrationBuilder.InsertData(
                table: "APIKey",
                columns: new[] { "Id", "Token", "IsActive" },
                values: new object[] { 1, "local-api-key", true });

            // Seeds one AppVersion row, for AppType Seller, with IsForceUpdate false.
            migrationBuilder.InsertData(
                table: "AppVersion",
                columns: new[] { "Id", "AppType", "Name", "CurrentVersion", "AppUrl", "IsForceUpdate", "PublishDate", "Description" },
                values: new object[] { 1, "Seller", "All in one seller app", "1.0", "http://127.0.0.1:5100/_public/img/apk/seller_1.0.apk", false, new DateTime(2022, 1, 1), "First release" });
            // Seed data ends
        }

        /// <summary>
        /// Down removes only the tables that Up created. Each DropTable also removes that table's
        /// rows and indexes, including the seed rows written into it above.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Goes first because its foreign key points at ReasonForDeleteUser, which is dropped
            // further down.
            migrationBuilder.DropTable(
                name: "UserReasonForDelete");

            migrationBuilder.DropTable(
                name: "UserSurveyRecord");

            migrationBuilder.DropTable(
                name: "UserSurveyQuestion");

            migrationBuilder.DropTable(
                name: "UserSurveyAnswer");

            migrationBuilder.DropTable(
                name: "UserSpecialDay");

            migrationBuilder.DropTable(
                name: "UserPhoneVerify");

            migrationBuilder.DropTable(
                name: "UserFav");

            migrationBuilder.DropTable(
                name: "SocialMedia");

            migrationBuilder.DropTable(
                name: "SendingSetting");

            migrationBuilder.DropTable(
                name: "SendingActionType");

            // Comes after UserReasonForDelete is gone, so no remaining table refers to it.
            migrationBuilder.DropTable(
                name: "ReasonForDeleteUser");

            migrationBuilder.DropTable(
                name: "FCMKey");

            migrationBuilder.DropTable(
                name: "DailySMSCount");

            migrationBuilder.DropTable(
                name: "CustomizeRole");

            migrationBuilder.DropTable(
                name: "Config_VerificationCode");

            migrationBuilder.DropTable(
                name: "Config_SocialMedia");

            migrationBuilder.DropTable(
                name: "ApplicationSetting");

            // Nothing refers to ApplicationInfo, so its place in the drop order does not matter.
            migrationBuilder.DropTable(
                name: "ApplicationInfo");
        }
    }
}
