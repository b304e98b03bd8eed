/*
 * Looks up the active users of one application configuration, either by occupation or by exact
 * registration number, and maps each one to a SearchUserByNameResponse. Both queries use the same
 * projection. The registration number comes from UniqueId, and the image URL is the user's MiniUrl
 * from UserImage. Name and Address are converted from Unicode to Zawgyi when the request calls for
 * Zawgyi.
 */
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Libraries;
using Auth.API.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Filters only on occupation, application configuration and active status, so every active
        /// user with that occupation in the configuration is returned.
        /// </summary>
        public async Task<List<SearchUserByNameResponse>> GetAllUsersByOccupationIdAndName(int OccupationId, int applicationConfigId)
        {
            // The flag is read once before the query, so the same choice of Zawgyi or Unicode
            // applies to every row in the result.
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // Url is null for a user who has no UserImage row.
            var data = await _context.User
                        .Where(x => x.OccupationId == OccupationId 
                                    && x.ApplicationConfigId == applicationConfigId
                                    && x.IsActive == true)
                        .Select(u => new SearchUserByNameResponse
                        {
                            Id = u.Id,
                            RegistrationNo = u.UniqueId,
                            Name = isZawgyi ? Rabbit.Uni2Zg(u.Name) : u.Name,
                            PhoneNo = u.PhoneNo,
                            Email = u.Email,
                            OccupationId = u.OccupationId,
                            Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                            CityId = u.CityId,
                            TownshipId = u.TownshipId,
                            Address = isZawgyi ? Rabbit.Uni2Zg(u.Address) : u.Address
                        }).ToListAsync();

            // Returns an empty list, not null, when no user matches.
            return data;
        }

        /// <summary>
        /// Matches the registration number, stored as UniqueId, and returns it in the
        /// RegistrationNo field.
        /// </summary>
        public async Task<List<SearchUserByNameResponse>> SearchUserByRegNo(string RegNo, int applicationConfigId, string token)
        {
            var userID = JwtValidator.GetUserByHeader(_httpContextAccessor, _context).Id;
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // RegNo must equal UniqueId exactly. Inactive users and users of other application
            // configurations are left out even when their number matches.
            var data = await _context.User
                .Where(x => x.UniqueId == RegNo 
                            && x.IsActive == true 
                            && x.ApplicationConfigId == applicationConfigId)
                .Select(u => new SearchUserByNameResponse
                {
                    Id = u.Id,
                    RegistrationNo = u.UniqueId,
                    Name = isZawgyi ? Rabbit.Uni2Zg(u.Name) : u.Name,
                    PhoneNo = u.PhoneNo,
                    Email = u.Email,
                    OccupationId = u.OccupationId,
                    Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                    CityId = u.CityId,
                    TownshipId = u.TownshipId,
                    Address = isZawgyi ? Rabbit.Uni2Zg(u.Address) : u.Address
                })
                .ToListAsync();

            return data;
        }
    }
}
