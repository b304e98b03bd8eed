/*
 * Finds active users of one application configuration whose UniqueId contains a given
 * registration-number fragment, and returns each as a SearchUserByNameResponse with the user's
 * mini image URL; when the request calls for it, Name and Address are converted through
 * Rabbit.Uni2Zg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using JWT;
using JWT.Algorithms;
using JWT.Serializers;
using Microsoft.EntityFrameworkCore;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// RegNo can match anywhere inside UniqueId. For example, "12" returns every active user of
        /// the configuration whose UniqueId contains "12".
        /// </summary>
        public async Task<List<SearchUserByNameResponse>> SearchUserByName(string RegNo, int applicationConfigId)
        {
            // This is read from the current HTTP context once, before the query runs, so every
            // returned row gets the same conversion.
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // Url comes from a subquery on UserImage and is null for a user with no image row.
            return await _context.User
                .Where(x => x.UniqueId.Contains(RegNo) && x.ApplicationConfigId == applicationConfigId && x.IsActive == true)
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
        }
     }
}
