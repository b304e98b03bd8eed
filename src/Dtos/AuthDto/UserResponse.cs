/*
 * Describes a user as returned by the auth calls, including social ids, role, gender and location
 * ids.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UserResponse
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public string AppleId { get; set; }
        public int CityId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Email { get; set; }
        public string FacebookId { get; set; }
        public int Gender { get; set; }
        public string GoogleId { get; set; }
        public bool IsMemberPointOnly { get; set; }
        public string Name { get; set; }
        public int? OccupationId { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// PasswordReset and RoleId are nullable, so null is distinct from false and from 0.
        /// </summary>
        public bool? PasswordReset { get; set; }
        public string PhoneNo { get; set; }
        public int? RoleId { get; set; }
        public string RoleName { get; set; }
        public int TownshipId { get; set; }
    }
}
