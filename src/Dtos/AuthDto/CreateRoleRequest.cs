/*
 * Names a new role within one application configuration.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class CreateRoleRequest
    {
        public int ApplicationConfigId { get; set; }
        public string Name { get; set; }
    }
}
