/*
 * Request carrying a code together with the user's new address, city and township ids, and
 * application id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class ChangeUserAddressVerifyRequest
    {
        public string Address { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CityId { get; set; }
        public string Code { get; set; }
        public int TownshipId { get; set; }
        public int UserId { get; set; }
    }
}
