/*
 * One seller row with role and custom role ids and names, active state, contact, image URL and
 * activity dates.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetAllSellerResponse
    {
        public int Id { get; set; }
        /// <summary>
        /// Ago is a string kept beside CreatedDate and LastActiveDate; this type does not compute
        /// it.
        /// </summary>
        public string Ago { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? CustomizeRoleId { get; set; }
        public string CustomizeRoleName { get; set; }
        public bool IsActive { get; set; }
        public DateTime? LastActiveDate { get; set; }
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        public int? RoleId { get; set; }
        public string RoleName { get; set; }
        public string Url { get; set; }
    }
}
