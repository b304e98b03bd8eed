/*
 * Sets a user's language, given as an int code.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangeLanguageRequest
    {
        public int Language { get; set; }
        public int UserId { get; set; }
    }
}
