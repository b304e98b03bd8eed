/*
 * Carries a code to check for a user, along with a language id and an application config id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class VerifyCodeRequest
    {
        public int ApplicationConfigId { get; set; }
        public string Code { get; set; }
        public int Language { get; set; }
        public int UserId { get; set; }
    }
}
