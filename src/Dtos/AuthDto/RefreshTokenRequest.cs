/*
 * Carries an access token, a refresh token and the application config id they belong to.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class RefreshTokenRequest
    {
        public string AccessToken { get; set; }
        public int ApplicationConfigId { get; set; }
        public string RefreshToken { get; set; }
    }
}
