/*
 * Seeds eight action names with ids 1 to 8 into SendingActionType through HasData. Each row is
 * active, created by user id 1, and stamped with the same fixed creation time. Migrations compare
 * these values with the previous model snapshot, so any edit here turns into an update in the next
 * migration.
 */
using System;
using Auth.API.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Auth.API.Context.Data
{
    public static class SendingActionTypeSeed
    {
        public static void Seed(ModelBuilder modelBuilder)
        {
            // The creation time is parsed from a constant instead of read from the clock; a value
            // that changed on every build would make each new migration rewrite all eight rows.
            // DateTime.Parse returns it with Kind Unspecified, using the current culture.
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 1, ActionName = "ForgotPasswordBuyer", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 2, ActionName = "ForgotPasswordSeller", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 3, ActionName = "ResendCode", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 4, ActionName = "RegistrationBuyer", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 5, ActionName = "RegistrationSeller", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 6, ActionName = "ChangeUserAddress", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 7, ActionName = "ChangePhoneNumber", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
            // Changing an Id makes a migration delete the row with the old id and insert one with
            // the new id.
            modelBuilder.Entity<SendingActionType>().HasData(new SendingActionType() { Id = 8, ActionName = "UpdatePhoneNumberInShoppingCart", IsActive = true, CreatedBy = 1, CreatedDate = DateTime.Parse("2022-08-12 02:51:07.7400000") });
        }
    }
}
