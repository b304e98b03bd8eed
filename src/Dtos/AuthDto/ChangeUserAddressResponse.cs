/*
 * Response carrying a status code and message with optional token and user data.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangeUserAddressResponse
    {
        public string Message { get; set; }
        public int StatusCode { get; set; }
        public TokenResponse Token { get; set; }
        public UserResponse User { get; set; }
    }
}
