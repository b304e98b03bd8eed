/*
 * Carries an admin's changes to a user: name, password, roles and an image sent as string content
 * with an extension.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdateUserByAdminRequest
    {
        public int ApplicationConfigId { get; set; }
        /// <summary>
        /// Both role ids are nullable, so an absent value binds to null and not to 0.
        /// </summary>
        public int? CustomizeRoleId { get; set; }
        public string Extension { get; set; }
        public string ImageContent { get; set; }
        public string Name { get; set; }
        public string NewPassword { get; set; }
        public int? RoleId { get; set; }
        public int UserId { get; set; }
    }
}
