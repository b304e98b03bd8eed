/*
 * Returns one page of active buyer users for an application config, with city and township names
 * filled in from a separate service. The database query filters, projects to UserInfo, orders
 * newest first and pages, then each returned user gets two awaited lookups using the caller's
 * token. When Rabbit.IsZawgyi is true, name, address, city and township go through Rabbit.Uni2Zg.
 */
using System;
using System.Linq.Expressions;
using Auth.API.Context;
using Auth.API.Helpers;
using Auth.API.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using AutoMapper;
using Auth.API.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Auth.API.Dtos.AuthDto;
using System.Drawing.Imaging;
using Auth.API.Interfaces.Services;
using Auth.API.Interfaces.Repos;
using Microsoft.Extensions.Configuration;
using QRCoder;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<GetMOEUserResponse> GetMOEUserList(int page, int count, int applicationConfigId, string token)
        {
            // Read once from the current request, then reused in both the query projection and the
            // per-user loop.
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var userList = new GetMOEUserResponse
            {
                UserList = new List<UserInfo>()
            };
            // Paging is one-based: page 3 with count 10 skips 20 rows and takes up to 10. Url is
            // null when the user has no UserImage row.
            var users = await _context.User.Where(x => x.ApplicationConfigId == applicationConfigId
            && x.UserTypeId == (int)EnumType.UserType.Buyer
            && x.IsActive == true
            ).Select(u => new UserInfo
            {
                Id = u.Id,
                RegistrationNo = u.UniqueId,
                Name = isZawgyi == true ? Rabbit.Uni2Zg(u.Name) : u.Name,
                PhoneNo = u.PhoneNo,
                Email = u.Email,
                OccupationId = u.OccupationId,
                Occupation = u.Occupation.Name,
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x=>x.MiniUrl).SingleOrDefault(),
                FacebookId = u.FacebookId,
                CityId = u.CityId,
                TownshipId = u.TownshipId,
                Address = isZawgyi == true ? Rabbit.Uni2Zg(u.Address) : u.Address,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                UserTypeId = u.UserTypeId,
                IsActive = u.IsActive
            }).Distinct().OrderByDescending(x => x.CreatedDate).Skip((page - 1) * count).Take(count).ToListAsync();

            if (users.Count > 0)
            {
                foreach (var user in users)
                {
                    // Lookups run one user at a time, so a page of n users makes 2n awaited
                    // service calls.
                    user.City = await _deliServices.GetCityName(token, user.CityId);
                    user.Township = await _deliServices.GetTownshipName(token, user.TownshipId);

                    user.City = isZawgyi == true ? Rabbit.Uni2Zg(user.City) : user.City;
                    user.Township = isZawgyi == true ? Rabbit.Uni2Zg(user.Township) : user.Township;
                }
            }

            userList.UserList = users;
            // Count is the size of this page, at most count, not the total of matching users.
            userList.Count = users.Count();





            return userList;
        }

    }
}
