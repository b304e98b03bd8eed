/*
 * Defines the Entity Framework Core context, which exposes the service's tables as DbSet
 * properties and shapes the model when it is built. OnModelCreating first turns every cascading
 * non-ownership foreign key into Restrict. It then adds fixed seed rows through the two seeding
 * classes and finally hands over to the base implementation.
 */
using System.Linq;
using Auth.API.Context.Data;
using Auth.API.Models;
using Auth.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Auth.API.Context
{
    public class AuthContext : DbContext
    {
        public AuthContext()
        {
        }
        /// <summary>
        /// Passes externally built options, such as provider and connection string, to the base
        /// DbContext.
        /// </summary>
        public AuthContext(DbContextOptions<AuthContext> options)
            : base(options)
        {
        }


        /// <summary>
        /// Each DbSet property brings its entity type into the model by convention, so its table is
        /// mapped and its foreign keys are visible to OnModelCreating.
        /// </summary>
        public virtual DbSet<EmailTemplate> EmailTemplate { get; set; }
        public virtual DbSet<MessageTemplate> MessageTemplate { get; set; }
        public virtual DbSet<User> User { get; set; }
        public virtual DbSet<UserImage> UserImage { get; set; }
        public virtual DbSet<UserToken> UserToken { get; set; }
        public virtual DbSet<UserType> UserType { get; set; }
        public virtual DbSet<ApplicationConfig> ApplicationConfig { get; set; }
        public virtual DbSet<Occupation> Occupation { get; set; }
        public virtual DbSet<UserVerificationCode> UserVerificationCode { get; set; }
        public virtual DbSet<Terms> Terms { get; set; }
        public virtual DbSet<Role> Role { get; set; }
        public virtual DbSet<CustomizeRole> CustomizeRole { get; set; }
        public virtual DbSet<AppVersion> AppVersion { get; set; }

        public virtual DbSet<APIKey> APIKey { get; set; }
        public virtual DbSet<ApplicationSetting> ApplicationSetting { get; set; }
        public virtual DbSet<Config_VerificationCode> Config_VerificationCode { get; set; }

        public virtual DbSet<UserPhoneVerify> UserPhoneVerify { get; set; }
        public virtual DbSet<DailySMSCount> DailySMSCount { get; set; }
        public virtual DbSet<ReasonForDeleteUser> ReasonForDeleteUser { get; set; }
        public virtual DbSet<UserReasonForDelete> UserReasonForDelete { get; set; }

        public virtual DbSet<SendingActionType> SendingActionType { get; set; }
        public virtual DbSet<SendingSetting> SendingSetting { get; set; }
        public virtual DbSet<FCMKey> FCMKey { get; set; }

        public virtual DbSet<Config_SocialMedia> Config_SocialMedia { get; set; }
        public virtual DbSet<SocialMedia> SocialMedia { get; set; }

        public virtual DbSet<ApplicationInfo> ApplicationInfo { get; set; }

        public DbSet<UserSurveyQuestion> UserSurveyQuestion { get; set; }
        public DbSet<UserSurveyAnswer> UserSurveyAnswer { get; set; }
        public DbSet<UserSurveyRecord> UserSurveyRecord { get; set; }
        public DbSet<UserSpecialDay> UserSpecialDay { get; set; }
        public DbSet<UserFav> UserFav { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {

            // Only foreign keys already in the model at this point are visited, including those
            // discovered through the DbSet properties and their navigations; ownership links keep
            // cascading, so an owned entity is still deleted with its owner.
            var cascadeFKs = modelBuilder.Model.GetEntityTypes()
                .SelectMany(t => t.GetForeignKeys())
                .Where(fk => !fk.IsOwnership && fk.DeleteBehavior == DeleteBehavior.Cascade);

            // With Restrict, deleting a principal row that still has dependents fails, either in
            // SaveChanges or in the database, instead of removing the dependents; the dependents
            // must be deleted or repointed first.
            foreach (var fk in cascadeFKs)
                fk.DeleteBehavior = DeleteBehavior.Restrict;

            // HasData rows are written by migrations, not at run time; the seeds run after the
            // delete rule change and before base.OnModelCreating.
            SeedReasonForDeleteUser.Seed(modelBuilder);
            SendingActionTypeSeed.Seed(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }
    }
}
