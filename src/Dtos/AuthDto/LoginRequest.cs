/*
 * Carries the credentials, language id, user type string and application config id that a login
 * call sends.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class LoginRequest
    {
        public int ApplicationConfigId { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public int Language { get; set; }
        public string Password { get; set; }
        public string UserType { get; set; }
    }
}
