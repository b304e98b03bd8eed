/*
 * Loads the users named in a comma-separated id list for one application config, keeping only
 * active users whose created date falls in the current month and year, and projects each into a
 * current-user response. When Rabbit.IsZawgyi is true for the request, names and addresses pass
 * through Rabbit.Uni2Zg. City and township names are then filled in per user through
 * _deliServices, using the caller's token.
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
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<List<AuthDto.GetCurrentUserResponse>> GetOrderUser(string ids, int applicationConfigId,
            string token)
        {
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // int.Parse throws FormatException on any non-numeric piece, including the empty piece
            // from "3,,7" or a trailing comma; "3,7" gives [3, 7].
            var userIds = ids.Split(',').Select(int.Parse).ToArray();
            var today = DateTime.Today;
            // Url uses SingleOrDefault, so a user with no image gets null and one with several
            // images makes the query throw.
            var users = await _context.User.Where(x => userIds.Contains(x.Id) && x.ApplicationConfigId == applicationConfigId &&
                                                       x.IsActive == true && x.CreatedDate.Month == today.Month &&
                                                       x.CreatedDate.Year == today.Year)
                .Select(u => new AuthDto.GetCurrentUserResponse()
                {
                    Id = u.Id,
                    RegistrationNo = u.UniqueId,
                    Name = isZawgyi ? Rabbit.Uni2Zg(u.Name) : u.Name,
                    PhoneNo = u.PhoneNo,
                    Email = u.Email,
                    OccupationId = u.OccupationId,
                    Occupation = u.Occupation.Name,
                    Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                    FacebookId = u.FacebookId,
                    CityId = u.CityId,
                    TownshipId = u.TownshipId,
                    Address = isZawgyi ? Rabbit.Uni2Zg(u.Address) : u.Address,
                    CreatedDate = u.CreatedDate,
                    UpdatedDate = u.UpdatedDate,
                    UserTypeId = u.UserTypeId,
                    IsActive = u.IsActive
                }).ToListAsync();

            if (users.Count > 0)
            {
                foreach (var u in users)
                {
                    // These calls are awaited one after another, so a list of n users makes 2n
                    // sequential service calls.
                    u.City = await _deliServices.GetCityName(token, u.CityId);
                    u.Township = await _deliServices.GetTownshipName(token, u.TownshipId);
                    // City and township names come from the service after the query, so the Zawgyi
                    // conversion is applied here as well.
                    u.City = isZawgyi ? Rabbit.Uni2Zg(u.City) : u.City;
                    u.Township = isZawgyi ? Rabbit.Uni2Zg(u.Township) : u.Township;
                }
            }

            return users;
        }

    }
}
