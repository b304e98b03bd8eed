/*
 * Fetches a batch of users from a comma-separated id list, limited to one application config and,
 * unless all users are requested, to active ones. It projects them in a single database query into
 * response objects, then fills in city and township names through an external service using the
 * caller's token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Interfaces.Repos;
using Auth.API.Context;
using Auth.API.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Configuration;
using System.Dynamic;
using Microsoft.AspNetCore.Http;
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using RestSharp;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<List<AuthDto.GetMultiUserResponse>> GetMultiUser(string ids, string token, bool isShowAllUser, int applicationConfigId)
        {
            // Int32.Parse throws on blank or non-numeric entries, so "3,,5" fails while "3,5"
            // yields [3, 5]; a repeated id still matches its user once.
            var userIds = ids.Split(',').Select(Int32.Parse).ToArray();

            // Url takes the user's image MiniUrl, falling back to the full Url when MiniUrl is
            // null. IsPhoneNoVerified is true only if a verified record matches the user's current
            // phone number, so a changed number reads as unverified.
            var users = await _context.User.Where(x => userIds.Contains(x.Id) && x.ApplicationConfigId == applicationConfigId && (isShowAllUser == true ? true : x.IsActive == true))
                .Select(u => new AuthDto.GetMultiUserResponse 
                { 
                    Id = u.Id,
                    RegistrationNo = u.UniqueId,
                    Name = u.Name,
                    PhoneNo = u.PhoneNo,
                    Email = u.Email,
                    OccupationId = u.OccupationId,
                    CityId = u.CityId,
                    TownshipId = u.TownshipId,
                    Occupation = u.Occupation.Name,
                    Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault() == null 
                    ? _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.Url).SingleOrDefault()
                    : _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                    FacebookId = u.FacebookId,
                    Address = u.Address,
                    CreatedDate = u.CreatedDate,
                    UpdatedDate = u.UpdatedDate,
                    UserTypeId = u.UserTypeId,
                    IsActive = u.IsActive,
                    IsPhoneNoVerified = _context.UserPhoneVerify.Any(x => x.UserId == u.Id && x.PhoneNo == u.PhoneNo && x.IsVerified == true)
                }).ToListAsync();

            if (users.Count > 0) {
                // Each user costs two awaited remote lookups, made one after another, so the time
                // grows with the batch size.
                foreach (var item in users)
                {
                    item.City = await _deliServices.GetCityName(token, item.CityId);
                    item.Township = await _deliServices.GetTownshipName(token, item.TownshipId);
                }
            }

            // No matching users gives an empty list, not null.
            return users;
        }
    }
}
