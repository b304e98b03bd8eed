/*
 * Asks for one role's details; RoleId may be null.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetRoleInfoByRoleIdRequest
    {
        public int ApplicationConfigId { get; set; }
        public int? RoleId { get; set; }
    }
}
