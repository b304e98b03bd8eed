/*
 * Full detail of one user: contact, login ids and method, address with city, town, label and
 * landmark, role and user type names, images in three sizes, plus a status code and message.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserDetailsResponse
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public string AppleId { get; set; }
        public int CityId { get; set; }
        public string CityName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string FacebookId { get; set; }
        /// <summary>
        /// Gender is an int code; this type does not define its values.
        /// </summary>
        public int Gender { get; set; }
        public bool IsPhoneNoVerified { get; set; }
        public string LabelName { get; set; }
        public string LandMark { get; set; }
        public string LoginMethod { get; set; }
        public string Message { get; set; }
        public string MiniUrl { get; set; }
        public string Name { get; set; }
        public string PhoneNo { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// StatusCode has no default, so it is 0 unless set.
        /// </summary>
        public int StatusCode { get; set; }
        public string ThumbnailUrl { get; set; }
        public int TownId { get; set; }
        public string TownName { get; set; }
        public string Url { get; set; }
        public string UserTypeName { get; set; }
    }
}
