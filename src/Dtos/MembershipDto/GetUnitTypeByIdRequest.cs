/*
 * Request body pairing a unit type id with an application configuration id.
 */
using System.ComponentModel.DataAnnotations;

namespace Auth.API.Dtos.MembershipDto
{
    public class GetUnitTypeByIdRequest
    {
        public int UnitTypeId { get; set; }

        public int ApplicationConfigId { get; set; }
    }
}
