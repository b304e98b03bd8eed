/*
 * Describes a role with its id, its name, a user count and the users' info.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class RoleList
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int UserCount { get; set; }
        public List<GetUserInfoResponse> UserInfoList { get; set; }
    }
}
