/*
 * Wraps one optional role id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class RoleAuthenticationRequest
    {
        public int? RoleId { get; set; }
    }
}
