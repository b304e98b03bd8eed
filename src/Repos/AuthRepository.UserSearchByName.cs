/*
 * Searches the active users of one application config and projects each match into a
 * SearchUserByNameResponse with a thumbnail URL. SearchUserByName matches a free-text term against
 * names and ids, and first reads a Zawgyi flag from the current HTTP context.
 * SearchUserByOccupationId filters by an exact occupation id instead. Both methods run a single EF
 * Core query that builds the response objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<List<SearchUserByNameResponse>> SearchUserByName(string name, int UserId, int applicationConfigId)
        {
            // When the request is flagged as Zawgyi, the term is converted to Unicode with Rabbit
            // before matching. Otherwise it is used unchanged.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            name = (isZawgyi) ? Rabbit.Zg2Uni(name) : name;

            // The term also matches digits of the id. For example, "12" finds ids 12, 112 and 120,
            // as well as any name containing "12". Only active users of the given application
            // config are returned.
            var result = await _context.User.Where(x => (x.Name.Contains(name) || x.Id.ToString().Contains(name)) && x.ApplicationConfigId == applicationConfigId && x.IsActive == true)
            .Select(u => new SearchUserByNameResponse
            {
                Id = u.Id,
                RegistrationNo = u.UniqueId,
                Name = u.Name,
                DateofBirth = u.DateOfBirth,
                PhoneNo = u.PhoneNo,
                Email = u.Email,
                OccupationId = u.OccupationId,
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                CityId = u.CityId,
                TownshipId = u.TownshipId,
                Address = u.Address
            }).ToListAsync();

            return result;
        }

        public async Task<List<SearchUserByNameResponse>> SearchUserByOccupationId(int OccupationId, int applicationConfigId, string token)
        {
            // Uses the same projection as the name search, but filters by exact occupation id
            // instead of text.
            var result = await _context.User.Where(x => x.OccupationId == OccupationId && x.ApplicationConfigId == applicationConfigId && x.IsActive == true)
            .Select(u => new SearchUserByNameResponse
            {
                Id = u.Id,
                RegistrationNo = u.UniqueId,
                Name = u.Name,
                DateofBirth = u.DateOfBirth,
                PhoneNo = u.PhoneNo,
                Email = u.Email,
                OccupationId = u.OccupationId,
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                CityId = u.CityId,
                TownshipId = u.TownshipId,
                Address = u.Address
            }).ToListAsync();

            return result;
        }
    }
}
