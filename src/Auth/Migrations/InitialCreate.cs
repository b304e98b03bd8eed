/*
 * Builds and tears down the first SQLite schema through Entity Framework Core's migration builder.
 * Up creates thirteen tables holding users, their tokens, images and verification codes, plus
 * lookup, template, version and configuration data, and Down drops the same thirteen. Only three
 * foreign keys exist, all among User, Occupation, UserType and UserToken, so Up must create the
 * referenced tables before the tables that reference them, and Down must drop them in reverse.
 * Every table uses an auto-incrementing integer key. Column types follow SQLite's storage classes,
 * so booleans land in INTEGER, dates in TEXT and password bytes in BLOB.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Auth.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// Runs when the migration is applied. Tables are created so that each foreign key's target
        /// already exists: first the ten tables with no outgoing keys, then User, which points at
        /// Occupation and UserType, then UserToken, which points at User. Indexes come last, once
        /// their tables exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Autoincrement annotation makes SQLite declare the key INTEGER PRIMARY KEY
            // AUTOINCREMENT, so an id freed by a deleted row is not handed out again; every table
            // below repeats this pattern. Token is nullable and has no index, so a lookup by token
            // scans the whole table.
            migrationBuilder.CreateTable(
                name: "APIKey",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Token = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APIKey", x => x.Id);
                });
            // Holds settings as one wide row per configuration. Only Id, DailySMSLimitCount and
            // the three Is flags are NOT NULL, while every URL, color, size and text column may
            // stay null. ProjectVersion is the one nullable integer.
            migrationBuilder.CreateTable(
                name: "ApplicationConfig",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AccentColor = table.Column<string>(type: "TEXT", nullable: true),
                    AndroidAppId = table.Column<string>(type: "TEXT", nullable: true),
                    ApiUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ApiUrlAuthNew = table.Column<string>(type: "TEXT", nullable: true),
                    ApiUrlDeliveryNew = table.Column<string>(type: "TEXT", nullable: true),
                    ApiUrlMemberpointNew = table.Column<string>(type: "TEXT", nullable: true),
                    ApiUrlNew = table.Column<string>(type: "TEXT", nullable: true),
                    BgUrlForDigitalMemberCard = table.Column<string>(type: "TEXT", nullable: true),
                    DailySMSLimitCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    IosAppId = table.Column<string>(type: "TEXT", nullable: true),
                    IsMemberpoint = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSoldCount = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsWishList = table.Column<bool>(type: "INTEGER", nullable: false),
                    LogoUrl = table.Column<string>(type: "TEXT", nullable: true),
                    MobileADSize = table.Column<string>(type: "TEXT", nullable: true),
                    MobileBannerSize = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PrimaryColor = table.Column<string>(type: "TEXT", nullable: true),
                    ProjectVersion = table.Column<int>(type: "INTEGER", nullable: true),
                    SMSShortCodeVMG = table.Column<string>(type: "TEXT", nullable: true),
                    SecondaryColor = table.Column<string>(type: "TEXT", nullable: true),
                    WebADSize = table.Column<string>(type: "TEXT", nullable: true),
                    WebBannerSize = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApplicationConfig", x => x.Id);
                });
            // IsForceUpdate and PublishDate are required. PublishDate is a DateTime stored as
            // TEXT, so ordering by it in SQL compares strings, which matches chronological order
            // only while every value is written in the same format.
            migrationBuilder.CreateTable(
                name: "AppVersion",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AppType = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    CurrentVersion = table.Column<string>(type: "TEXT", nullable: true),
                    AppUrl = table.Column<string>(type: "TEXT", nullable: true),
                    IsForceUpdate = table.Column<bool>(type: "INTEGER", nullable: false),
                    PublishDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppVersion", x => x.Id);
                });
            // EmailTemplate and MessageTemplate both carry an ActionName column with no unique
            // index, so the schema accepts several templates with the same action name.
            migrationBuilder.CreateTable(
                name: "EmailTemplate",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActionName = table.Column<string>(type: "TEXT", nullable: true),
                    Body = table.Column<string>(type: "TEXT", nullable: true),
                    Subject = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailTemplate", x => x.Id);
                });
            // Unlike EmailTemplate, a message template keeps a single text column instead of a
            // subject and body pair.
            migrationBuilder.CreateTable(
                name: "MessageTemplate",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ActionName = table.Column<string>(type: "TEXT", nullable: true),
                    Message = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MessageTemplate", x => x.Id);
                });
            // Occupation is the principal table for User.OccupationId, so it has to exist before
            // User is created below.
            migrationBuilder.CreateTable(
                name: "Occupation",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Occupation", x => x.Id);
                });
            // Role stands alone: User.RoleId and User.CustomizeRoleId are plain nullable integers
            // with no foreign key to it, so the database does not check that a user's role id
            // exists.
            migrationBuilder.CreateTable(
                name: "Role",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RoleName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Role", x => x.Id);
                });
            // AppConfigId, CreatedBy and UpdatedBy are integers with no foreign keys, so nothing
            // in the schema ties a Terms row to an ApplicationConfig row or to a user. The
            // UpdatedDate and UpdatedBy pair is nullable and can stay empty.
            migrationBuilder.CreateTable(
                name: "Terms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AppConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Terms", x => x.Id);
                });
            // UserId here is required but has no foreign key or index, so an image row can name a
            // user id that does not exist, and lookups by user scan the table.
            migrationBuilder.CreateTable(
                name: "UserImage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    MiniUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ThumbnailUrl = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserImage", x => x.Id);
                });
            // UserType is the principal for the required User.UserTypeId key, so it is created
            // before User, and a UserType row must exist before any user can reference it.
            migrationBuilder.CreateTable(
                name: "UserType",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserType", x => x.Id);
                });
            // UserId has no foreign key, index or unique constraint, so one user may hold several
            // verification code rows at once. IsDeleted is a required boolean stored as INTEGER 0
            // or 1, so flagged rows stay in the table.
            migrationBuilder.CreateTable(
                name: "UserVerificationCode",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserVerificationCode", x => x.Id);
                });
            // User is created after Occupation and UserType because its constraints reference
            // both. Of its id columns, only OccupationId and UserTypeId get foreign keys.
            // ApplicationConfigId, CityId and TownshipId are required integers, and RoleId and
            // CustomizeRoleId are nullable ones, none of them checked against another table.
            // PasswordHash and PasswordSalt are nullable BLOBs, so a user row can exist with no
            // password stored.
            migrationBuilder.CreateTable(
                name: "User",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    AppleId = table.Column<string>(type: "TEXT", nullable: true),
                    ApplicationConfigId = table.Column<int>(type: "INTEGER", nullable: false),
                    CityId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedBy = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CustomizeRoleId = table.Column<int>(type: "INTEGER", nullable: true),
                    DateOfBirth = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    FacebookId = table.Column<string>(type: "TEXT", nullable: true),
                    Gender = table.Column<int>(type: "INTEGER", nullable: false),
                    GoogleId = table.Column<string>(type: "TEXT", nullable: true),
                    HasViberWithPhoneNO = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsMemberPointOnly = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsTester = table.Column<bool>(type: "INTEGER", nullable: false),
                    LabelName = table.Column<string>(type: "TEXT", nullable: true),
                    LandMark = table.Column<string>(type: "TEXT", nullable: true),
                    Language = table.Column<int>(type: "INTEGER", nullable: false),
                    LoginMethod = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OccupationId = table.Column<int>(type: "INTEGER", nullable: true),
                    PasswordHash = table.Column<byte[]>(type: "BLOB", nullable: true),
                    PasswordReset = table.Column<bool>(type: "INTEGER", nullable: true),
                    PasswordSalt = table.Column<byte[]>(type: "BLOB", nullable: true),
                    PhoneNo = table.Column<string>(type: "TEXT", nullable: true),
                    RoleId = table.Column<int>(type: "INTEGER", nullable: true),
                    SentCodeCount = table.Column<int>(type: "INTEGER", nullable: true),
                    TownshipId = table.Column<int>(type: "INTEGER", nullable: false),
                    UniqueId = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_User", x => x.Id);
                    // OccupationId is nullable, so a user may have no occupation. No onDelete is
                    // passed, so the builder's default referential action governs deleting an
                    // Occupation row that is still in use.
                    table.ForeignKey(
                        name: "FK_User_Occupation_OccupationId",
                        column: x => x.OccupationId,
                        principalTable: "Occupation",
                        principalColumn: "Id");
                    // Restrict makes deleting a UserType that any user still references fail,
                    // instead of cascading to those users or setting their key to null.
                    table.ForeignKey(
                        name: "FK_User_UserType_UserTypeId",
                        column: x => x.UserTypeId,
                        principalTable: "UserType",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
            // Created last among the tables because its only foreign key points at User.
            migrationBuilder.CreateTable(
                name: "UserToken",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    AccessToken = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RefreshToken = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserToken", x => x.Id);
                    // Restrict blocks deleting a user while a token row still references that
                    // user, so the token row has to be removed first.
                    table.ForeignKey(
                        name: "FK_UserToken_User_UserId",
                        column: x => x.UserId,
                        principalTable: "User",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
            // Indexes on the two User foreign-key columns speed up joins, and they speed up the
            // child-row lookup SQLite performs when an Occupation or UserType row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_User_OccupationId",
                table: "User",
                column: "OccupationId");
            migrationBuilder.CreateIndex(
                name: "IX_User_UserTypeId",
                table: "User",
                column: "UserTypeId");
            // unique: true limits each user to one UserToken row. For example, if user 7 already
            // has a row, inserting a second row with UserId 7 fails with a constraint error, so a
            // new token pair has to update or replace the existing row.
            migrationBuilder.CreateIndex(
                name: "IX_UserToken_UserId",
                table: "UserToken",
                column: "UserId",
                unique: true);
        }

        /// <summary>
        /// Reverts the migration by dropping every table Up created. Order matters only for the
        /// foreign keys: UserToken goes before User, and User goes before Occupation and UserType,
        /// so no drop removes a table that a remaining table still references. The indexes
        /// disappear with their tables, so they need no separate drop calls.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These six tables have no foreign keys in or out, so their position in the sequence
            // is free.
            migrationBuilder.DropTable(
                name: "APIKey");

            migrationBuilder.DropTable(
                name: "AppVersion");

            migrationBuilder.DropTable(
                name: "EmailTemplate");

            migrationBuilder.DropTable(
                name: "MessageTemplate");

            migrationBuilder.DropTable(
                name: "Terms");

            migrationBuilder.DropTable(
                name: "UserImage");

            // UserToken is dropped before User because its foreign key still points at User.
            migrationBuilder.DropTable(
                name: "UserToken");

            migrationBuilder.DropTable(
                name: "UserVerificationCode");

            // User goes only after UserToken is gone and before Occupation and UserType, its two
            // principal tables.
            migrationBuilder.DropTable(
                name: "User");

            // ApplicationConfig and Role have no foreign keys pointing at them, so they could be
            // dropped at any point. Occupation and UserType must wait until User is gone.
            migrationBuilder.DropTable(
                name: "ApplicationConfig");

            migrationBuilder.DropTable(
                name: "Occupation");

            migrationBuilder.DropTable(
                name: "Role");

            migrationBuilder.DropTable(
                name: "UserType");
        }
    }
}
