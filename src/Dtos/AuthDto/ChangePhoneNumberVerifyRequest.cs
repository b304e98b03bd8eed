/*
 * Pairs a verification Code with the email or phone number it applies to.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangePhoneNumberVerifyRequest
    {
        public int ApplicationConfigId { get; set; }
        public string Code { get; set; }
        public string EmailOrPhoneNo { get; set; }
    }
}
