/*
 * Bundles what a login call returns: a status code and message, the issued tokens, the user, the
 * application config and its settings, and a seller dashboard URL string.
 */
using System;
using Auth.API.Models;

namespace Auth.API.Dtos.AuthDto
{
    public class LoginResponse
    {
        public ApplicationConfigResponse Application { get; set; }
        public ApplicationSetting ApplicationSetting { get; set; }
        public string Message { get; set; }
        public string SellerDashboardAPI { get; set; }
        public int StatusCode { get; set; }
        public TokenResponse Token { get; set; }
        public UserResponse User { get; set; }
    }
}
