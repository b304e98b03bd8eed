/*
 * Request for creating a user with name, login, password, role ids and an image given as content
 * plus extension.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class CreateUserByAdminRequest
    {
        public int ApplicationConfigId { get; set; }
        /// <summary>
        /// CustomizeRoleId may be null; RoldId defaults to 0.
        /// </summary>
        public int? CustomizeRoleId { get; set; }
        public string EmailOrPhoneNo { get; set; }
        public string Extension { get; set; }
        public string ImageContent { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public int RoldId { get; set; }
    }
}
