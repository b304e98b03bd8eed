/*
 * Login request body where model validation requires both a user name and a password.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;

namespace Auth.API.Dtos.SwaggerAuthService
{
    public class LoginRequest
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
    }
}
