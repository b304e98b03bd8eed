/*
 * A list of RoleList entries with a total user count.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetRoleWithUserCountResponse
    {
        public List<RoleList> RoleList { get; set; }
        public int TotalUserCount { get; set; }
    }
}
