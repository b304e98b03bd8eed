/*
 * Carries an email or phone number and a language id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdatePhoneNumberRequest
    {
        public string EmailOrPhoneNo { get; set; }
        public int Language { get; set; }
    }
}
