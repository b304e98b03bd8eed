/*
 * Holds one search hit's contact fields and an optional date of birth and occupation.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SearchUserByNameResponse
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public int CityId { get; set; }
        public DateTime? DateofBirth { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public int? OccupationId { get; set; }
        public string PhoneNo { get; set; }
        public string RegistrationNo { get; set; }
        public int TownshipId { get; set; }
        public string Url { get; set; }
    }
}
