/*
 * Carries a user image as a string plus its extension.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UserImageRequest
    {
        public string UserImageStr { get; set; }
        public string UserImageStrExtension { get; set; }
    }
}
