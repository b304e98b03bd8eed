/*
 * Result of a password reset request: status code, message, the application's id and name, and
 * optional token and user.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ForgotPasswordResponse
    {
        public int AppConfigId { get; set; }
        public string ApplicaitonName { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
        public TokenResponse Token { get; set; }
        public UserResponse User { get; set; }
    }
}
