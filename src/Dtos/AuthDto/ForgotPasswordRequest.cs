/*
 * Names the email or phone number, application and language for a password reset.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ForgotPasswordRequest
    {
        public int ApplicationConfigId { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public int Language { get; set; }
    }
}
