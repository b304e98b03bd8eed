/*
 * Names the user and the email or phone number to which a code is sent again.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ResendCodeRequest
    {
        public int ApplicationConfigId { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public int UserId { get; set; }
    }
}
