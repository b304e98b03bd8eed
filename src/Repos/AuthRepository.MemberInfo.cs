/*
 * Loads one active user's profile for an application config, with image URLs and a
 * phone-verification flag computed inside the same database query. City and township names are
 * then filled in from an external service using the caller's token. Returns null when no user
 * matches, and an empty response object when anything throws.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Interfaces.Repos;
using Microsoft.EntityFrameworkCore;
using Auth.API.Models;
using Microsoft.Extensions.Logging;
using System.Net.Mail;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos;
using Auth.API.Services;
using Auth.API.Helpers;
using Microsoft.AspNetCore.Http;
using AutoMapper.Configuration;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<GetUserInfoResponse> GetMemberInfo(string token, int userId, int applicationConfigId)
        {
            try
            {
                // Each URL field comes from the first UserImage row for the user, or null if there
                // is none. IsPhoneNoVerified is true only when a verified row matches the user's
                // current phone number, so a number with no verified row reads as unverified.
                var userInfo = await _context.User
                    .Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId && x.IsActive == true)
                    .Select(u => new GetUserInfoResponse()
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
                        Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.Url).FirstOrDefault(),
                        ThumbnailUrl = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.ThumbnailUrl).FirstOrDefault(),
                        MiniUrl = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).FirstOrDefault(),

                        FacebookId = u.FacebookId,
                        Address = u.Address,
                        CreatedDate = u.CreatedDate,
                        UpdatedDate = u.UpdatedDate,
                        UserTypeId = u.UserTypeId,
                        RoleId = u.RoleId,
                        IsActive = u.IsActive,
                        Language = u.Language,
                        IsPhoneNoVerified = _context.UserPhoneVerify.Any(v => v.UserId == userId && v.PhoneNo == u.PhoneNo && v.IsVerified == true)
                    }).FirstOrDefaultAsync();

                if (userInfo != null)
                {
                    // These two lookups run one after the other, and only when a user was found.
                    // Because they sit inside the try, a failure here discards the loaded profile
                    // and yields the empty response.
                    userInfo.City = await _deliServices.GetCityName(token, userInfo.CityId);
                    userInfo.Township = await _deliServices.GetTownshipName(token, userInfo.TownshipId);
                }

                return userInfo;
            }
            catch (Exception)
            {
                // Callers can tell the cases apart: null means not found, while a default-valued
                // object (Id 0) means an error.
                return new GetUserInfoResponse();
            }
        }
    }
}
