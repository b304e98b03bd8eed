/*
 * Carries only an email or phone number and a password.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SellerLoginRequest
    {
        public string EmailOrPhoneNo { get; set; }
        public string Password { get; set; }
    }
}
