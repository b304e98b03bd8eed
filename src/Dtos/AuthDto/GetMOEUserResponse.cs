/*
 * A count with a list of UserInfo models from Auth.API.Models.
 */
using System;
using System.Collections.Generic;
using Auth.API.Models;

namespace Auth.API.Dtos.AuthDto
{
    public class GetMOEUserResponse
    {
        public int Count { get; set; }
        public List<UserInfo> UserList { get; set; }
    }
}
