/*
 * Returns user names as a plain list of strings.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserNameListRespond
    {
        public List<string> UserNames { get; set; }
    }
}
