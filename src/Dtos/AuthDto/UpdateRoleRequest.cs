/*
 * Renames the role with this id within one application config.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdateRoleRequest
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public string Name { get; set; }
    }
}
