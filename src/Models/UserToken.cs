/*
 * Plain data holder: an AccessToken and RefreshToken pair with CreatedDate for a UserId, holding
 * the User object too.
 */
using System;

namespace Auth.API.Models
{
    public class UserToken
    {
        public int Id { get; set; }
        public string AccessToken { get; set; }
        public DateTime CreatedDate { get; set; }
        public string RefreshToken { get; set; }
        public User User { get; set; }
        public int UserId { get; set; }
    }
}
