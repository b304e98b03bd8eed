/*
 * One user row for a multi-user lookup with contact, location, occupation, verification and active
 * flags, user type and dates.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetMultiUserResponse
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public int CityId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Email { get; set; }
        public string FacebookId { get; set; }
        public bool IsActive { get; set; }
        public bool IsPhoneNoVerified { get; set; }
        public string Name { get; set; }
        public string Occupation { get; set; }
        /// <summary>
        /// OccupationId may be null; CityId and TownshipId read 0 when unset.
        /// </summary>
        public int? OccupationId { get; set; }
        public string PhoneNo { get; set; }
        public string RegistrationNo { get; set; }
        /// <summary>
        /// TotalCount sits on each row rather than on a wrapper, so every row of a page can carry
        /// the overall total.
        /// </summary>
        public int TotalCount { get; set; }
        public string Township { get; set; }
        public int TownshipId { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string Url { get; set; }
        public int UserTypeId { get; set; }
    }
}
