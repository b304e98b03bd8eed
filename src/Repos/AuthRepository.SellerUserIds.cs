/*
 * Loads the active seller users of one application config and projects each into a response with
 * contact, occupation, location and image fields, optionally keeping only sellers whose lowercased
 * name starts with a fixed test prefix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Microsoft.EntityFrameworkCore;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// When isGetTesterSeller is false, the name condition is true for every row, so no seller
        /// is filtered by name.
        /// </summary>
        public async Task<List<GetAllSellerUserIdResponse>> GetAllSellerUserId(int applicationConfigId, bool isGetTesterSeller)
        {
            // Url comes from a per-user image subquery, so a user with no image row gets a null
            // Url.
            var list = await _context.User.Where(x => 
                x.UserTypeId == (int)EnumType.UserType.Seller && 
                x.ApplicationConfigId == applicationConfigId && 
                (isGetTesterSeller == false ? true : x.Name.ToLower().StartsWith("norberatest")) &&
                x.IsActive == true
            ).Select(u => new GetAllSellerUserIdResponse
            {
                Id = u.Id,
                Name = u.Name,
                PhoneNo = u.PhoneNo,
                Email = u.Email,
                OccupationId = u.OccupationId,
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                CityId = u.CityId,
                TownshipId = u.TownshipId,
                Address = u.Address
            }).ToListAsync();
            
            // When no seller matches, this is an empty list, not null.
            return list;
        }

    }
}
