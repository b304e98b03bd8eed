/*
 * One permission entry: whether a role may perform a named action in a named module.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AuthSetting
    {
        public int RoleId { get; set; }
        public string ModuleName { get; set; }
        public string ActionName { get; set; }
        public bool IsAllowed { get; set; }
    }
}
