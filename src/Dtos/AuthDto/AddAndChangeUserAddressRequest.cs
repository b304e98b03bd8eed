/*
 * Request carrying one labelled address of a user, with city and town ids, a landmark and the
 * application id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AddAndChangeUserAddressRequest
    {
        public string Address { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CityId { get; set; }
        public string LabelName { get; set; }
        public string LandMark { get; set; }
        public int TownId { get; set; }
        public int UserId { get; set; }
    }
}
