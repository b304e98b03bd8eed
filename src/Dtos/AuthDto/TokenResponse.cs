/*
 * Holds an access token and a refresh token with their expirations; AutoMapperProfiles maps it
 * onto UserToken by matching member names.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class TokenResponse
    {
        public string AccessToken { get; set; }
        public double AccessTokenExpiration { get; set; }
        public string RefreshToken { get; set; }
        public long TokenExpired { get; set; }
    }
}
