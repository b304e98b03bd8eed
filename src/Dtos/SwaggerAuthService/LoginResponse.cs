/*
 * Login response body whose only field is the Success flag.
 */
using Auth.API.Dtos.MembershipDto;
using Microsoft.Extensions.Configuration;

namespace Auth.API.Dtos.SwaggerAuthService
{
    public class LoginResponse
    {
        public bool Success { get; set; }

    }
}
