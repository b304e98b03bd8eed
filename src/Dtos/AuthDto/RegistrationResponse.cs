/*
 * Returns the status and message of a registration, the user and that user's tokens.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class RegistrationResponse
    {
        public string Message { get; set; }
        public int StatusCode { get; set; }
        public UserResponse User { get; set; }
        public TokenResponse UserToken { get; set; }
    }
}
