/*
 * Returns the status, message and user of a resend-code call.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ResendCodeResponse
    {
        public string Message { get; set; }
        public int StatusCode { get; set; }
        public UserResponse User { get; set; }
    }
}
