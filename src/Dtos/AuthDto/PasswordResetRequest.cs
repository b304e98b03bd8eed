/*
 * Carries a new password for an email or phone number, with a language id, an application config
 * id and a seller-side flag.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class PasswordResetRequest
    {
        public int ApplicationConfigId { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public int Language { get; set; }
        public string Password { get; set; }
        public bool isBuyerResetFromSeller { get; set; }
    }
}
