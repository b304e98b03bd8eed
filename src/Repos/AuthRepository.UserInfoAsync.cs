/*
 * Reads one active user's profile, scoped to an application configuration, and shapes it into a
 * response object inside the query projection, pulling in the occupation name and the user's mini
 * image URL.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Models;
using Auth.API.Interfaces.Repos;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using log4net;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {

        /// <summary>
        /// Both the user id and the application configuration id must match, so the same id under
        /// another configuration yields nothing.
        /// </summary>
        public async Task<AuthDto.GetUserInfoResponse> GetUserInfoAsync(int userId, int applicationConfigId)
        {
            // Inactive users are filtered out, and FirstOrDefaultAsync gives the default result
            // when no row matches. Url stays null when the user has no image row.
            return await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId && x.IsActive == true).Select(u => new AuthDto.GetUserInfoResponse
            {
                Id = u.Id,
                RegistrationNo = u.UniqueId,
                Name = u.Name,
                PhoneNo = u.PhoneNo,
                Email = u.Email,
                Occupation = u.Occupation.Name,
                OccupationId = u.OccupationId,
                CityId = u.CityId,
                TownshipId = u.TownshipId,
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                FacebookId = u.FacebookId,
                Address = u.Address,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                UserTypeId = u.UserTypeId,
                RoleId = u.RoleId,
                IsActive = u.IsActive
            }).FirstOrDefaultAsync();
        }
    }
}
