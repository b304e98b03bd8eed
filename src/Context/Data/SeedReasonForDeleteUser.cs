/*
 * Registers six fixed reasons for deleting an account as model seed data, with ids 1 to 6 and all
 * active. Because HasData is used, a migration inserts, updates or deletes these rows whenever the
 * values here change.
 */
using Auth.API.Models;
using Microsoft.EntityFrameworkCore;

namespace Auth.API.Context.Data
{
    public static class SeedReasonForDeleteUser
    {
        public static void Seed(ModelBuilder modelBuilder)
        {
            // HasData needs the key set explicitly; reusing an Id in another call for the same
            // entity makes model building throw.
            modelBuilder.Entity<ReasonForDeleteUser>().HasData(new ReasonForDeleteUser() { Id = 1, Text = "I spend too much time on this application.", IsActive = true });
            modelBuilder.Entity<ReasonForDeleteUser>().HasData(new ReasonForDeleteUser() { Id = 2, Text = "This app doesn't have any fun to use.", IsActive = true });
            modelBuilder.Entity<ReasonForDeleteUser>().HasData(new ReasonForDeleteUser() { Id = 3, Text = "My account was hacked.", IsActive = true });
            modelBuilder.Entity<ReasonForDeleteUser>().HasData(new ReasonForDeleteUser() { Id = 4, Text = "Because of my personal issues.", IsActive = true });
            modelBuilder.Entity<ReasonForDeleteUser>().HasData(new ReasonForDeleteUser() { Id = 5, Text = "I don't feel safe using this app.", IsActive = true });
            modelBuilder.Entity<ReasonForDeleteUser>().HasData(new ReasonForDeleteUser() { Id = 6, Text = "Other, please explain furter.", IsActive = true });
        }
    }
}
