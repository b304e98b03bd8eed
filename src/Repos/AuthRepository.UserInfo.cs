/*
 * Loads one active user's profile for a given application configuration, shaping it directly into
 * the response object inside a single database query.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Auth.API.Interfaces.Repos;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns null when no active user matches both the user id and the application config id,
        /// so an inactive user looks the same to callers as a missing one.
        /// </summary>
        public async Task<Auth.API.Dtos.AuthDto.GetUserInfoResponse> GetUserInfo(int userId, int applicationConfigId)
        {
            // Occupation name and image URL are read in the same query as the user row, and a user
            // without an image row gets a null Url.
            var data = await _context.User
            .Where(x => x.Id == userId
                    && x.ApplicationConfigId == applicationConfigId &&
                    x.IsActive == true
                    )
            .Select(u => new Auth.API.Dtos.AuthDto.GetUserInfoResponse
            {
                Id = u.Id,
                RegistrationNo = u.UniqueId,
                Name = u.Name,
                DateOfBirth = u.DateOfBirth,
                PhoneNo = u.PhoneNo,
                Email = u.Email,
                OccupationId = u.OccupationId,
                CityId = u.CityId,
                TownshipId = u.TownshipId,
                Occupation = u.Occupation.Name,
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                FacebookId = u.FacebookId,
                Address = u.Address,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                UserTypeId = u.UserTypeId,
                RoleId = u.RoleId,
                IsActive = u.IsActive,
            }).FirstOrDefaultAsync();
            return data;
        }
    }
}
