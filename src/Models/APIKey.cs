/*
 * Holds a token string with an id and an active flag.
 */
using System;

namespace Auth.API.Models
{
    public class APIKey
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string Token { get; set; }
    }
}
