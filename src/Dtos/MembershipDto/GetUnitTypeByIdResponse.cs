/*
 * Response body with a single field holding the unit type's name.
 */
using System.ComponentModel.DataAnnotations;

namespace Auth.API.Dtos.MembershipDto
{
    public class GetUnitTypeByIdResponse
    {
        public string UnitTypeName { get; set; }
    }
}
