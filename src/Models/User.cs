/*
 * Plain data holder for one account, with no logic: contact and address fields, GoogleId,
 * FacebookId and AppleId beside LoginMethod, password hash and salt as raw bytes, and several
 * flags. Occupation and UserType are held as whole objects next to OccupationId and UserTypeId,
 * while UserToken has no id here and points back through UserToken.User.
 */
using System;

namespace Auth.API.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public string AppleId { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CityId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// CustomizeRoleId, OccupationId and RoleId are nullable and may be absent, unlike CityId
        /// and TownshipId, which are plain ints and default to 0.
        /// </summary>
        public int? CustomizeRoleId { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Email { get; set; }
        public string FacebookId { get; set; }
        public int Gender { get; set; }
        public string GoogleId { get; set; }
        public bool HasViberWithPhoneNO { get; set; }
        public bool IsActive { get; set; }
        public bool IsMemberPointOnly { get; set; }
        public bool IsTester { get; set; }
        public string LabelName { get; set; }
        public string LandMark { get; set; }
        public int Language { get; set; }
        public string LoginMethod { get; set; }
        public string Name { get; set; }
        public Occupation Occupation { get; set; }
        public int? OccupationId { get; set; }
        public byte[] PasswordHash { get; set; }
        public bool? PasswordReset { get; set; }
        public byte[] PasswordSalt { get; set; }
        public string PhoneNo { get; set; }
        public int? RoleId { get; set; }
        public int? SentCodeCount { get; set; }
        public int TownshipId { get; set; }
        public string UniqueId { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public UserToken UserToken { get; set; }
        public UserType UserType { get; set; }
        public int UserTypeId { get; set; }
        public string Username { get; set; }
    }
}
