/*
 * Fills an empty User table from Context/UserSeed.json. Each user gets the configured seed
 * password, hashed with HMACSHA512 under a random per-user key that is stored as the salt.
 * AuthConst.loadConfigData must run first, because a null password makes Encoding.UTF8.GetBytes
 * throw.
 */
using Auth.API.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Auth.API.Context
{
    public class Seed
    {



        public static void SeedUser(AuthContext context)
        {
            DateTime today = DateTime.Today;

            // Any existing user skips the whole seed, so a restart never adds duplicates.
            if (!context.User.Any())
            {
                // The relative path is resolved against the current working directory, not the
                // base directory.
                var userData = File.ReadAllText("Context/UserSeed.json");
                var users = JsonConvert.DeserializeObject<List<User>>(userData);
                foreach (var user in users)
                {
                    byte[] passwordHash, passwordSalt;
                    // Every seeded user gets the password of the setting Auth.seedUserPassword, but a
                    // fresh salt per user, so the stored hashes all differ.
                    CreatePasswordHash(Auth.API.Const.AuthConst.SEED_USER_PASSWORD, out passwordHash, out passwordSalt);

                    user.CreatedDate = today;

                    user.PasswordHash = passwordHash;
                    user.PasswordSalt = passwordSalt;

                    // ToLower uses the current culture and throws if the JSON leaves Name or
                    // PhoneNo null.
                    user.Name = user.Name.ToLower();
                    user.PhoneNo = user.PhoneNo.ToLower();
                    context.User.Add(user);
                }
                // A single SaveChanges covers all users, so a failure inserts none of them.
                context.SaveChanges();
            }
        }
        /// <summary>
        /// The parameterless HMACSHA512 generates a random 128-byte key, which becomes the salt,
        /// and the hash is the 64-byte HMAC of the UTF-8 password; to check a password, recompute
        /// with new HMACSHA512(salt) and compare the bytes.
        /// </summary>
        public static void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA512())
            {
                passwordSalt = hmac.Key;
                passwordHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
            }
        }

    }
}
