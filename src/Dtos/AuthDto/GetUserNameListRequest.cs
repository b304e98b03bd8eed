/*
 * Carries one user name string to look up.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserNameListRequest
    {
        public string UserName { get; set; }
    }
}
