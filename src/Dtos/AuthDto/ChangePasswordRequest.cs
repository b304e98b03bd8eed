/*
 * Request carrying a user's old and new password plus application id and language code.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangePasswordRequest
    {
        public int ApplicationConfigId { get; set; }
        public int Language { get; set; }
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
        public int UserId { get; set; }
    }
}
