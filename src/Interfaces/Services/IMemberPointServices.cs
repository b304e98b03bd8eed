/*
 * Declares calls to the member point service for a user's own points, setting a new member's
 * config level and reading a unit type.
 */
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Dtos.MembershipDto;

namespace Auth.API.Interfaces.Services
{
    /// <summary>
    /// Client of the member point service.
    /// </summary>
    public interface IMemberPointServices
    {
        /// <summary>
        /// The call takes the caller's token and an application config id with the request.
        /// </summary>
        Task<GetMyOwnPointResponse> GetMyOwnPoint(GetMyOwnPointRequest request, string token, int applicationConfigId);
        Task<ResponseStatus> SetConfigLevelToNewMember(int UserId, string token, int applicationConfigId);
        Task<GetUnitTypeByIdResponse> GetUnitTypeById(int ApplicationConfigId);
    }
}
