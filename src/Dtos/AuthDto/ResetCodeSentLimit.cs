/*
 * Wraps a single user id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ResetCodeSentLimit
    {
        public int UserId { get; set; }
    }
}
