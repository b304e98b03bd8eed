/*
 * Looks up a customized role by id within one application config and, if it is found and not
 * deleted, fills a response with the role's id and name, its active users, their count and
 * authentication settings from another service. A missing role gives an empty response, and any
 * exception is logged and gives null.
 */
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using AutoMapper;
using log4net;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Callers must tell null (an exception occurred) from an empty response (no matching
        /// role); isTester widens the user list.
        /// </summary>
        public async Task<AuthDto.GetRoleInfoByRoleIdResponse> GetRoleInfoByRoleId(AuthDto.GetRoleInfoByRoleIdRequest request, string token, bool isTester)
        {
            try
            {
                var response = new AuthDto.GetRoleInfoByRoleIdResponse();

                var role = await _context.CustomizeRole.Where(w => w.Id == request.RoleId && w.IsDeleted == false && w.ApplicationConfigId == request.ApplicationConfigId).FirstOrDefaultAsync();

                if (role != null)
                {
                    response.Id = role.Id;
                    response.Name = role.Name;
                   
                    // Users are matched on CustomizeRoleId, not RoleId. When isTester is false,
                    // names starting with the fixed test prefix in any letter case are dropped.
                    response.UserInfoList = await _context.User.Where(w => w.CustomizeRoleId == request.RoleId && w.ApplicationConfigId == request.ApplicationConfigId &&  w.IsActive == true &&
                    (isTester == true ? true : !(w.Name.ToLower().StartsWith("norberatest"))))
                        .Select(u => new AuthDto.GetUserInfoResponse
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
                            Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                            FacebookId = u.FacebookId,
                            Address = u.Address,
                            CreatedDate = u.CreatedDate,
                            UpdatedDate = u.UpdatedDate,
                            UserTypeId = u.UserTypeId,
                            RoleId = u.RoleId,
                            IsActive = u.IsActive,
                            Language = u.Language
                        }).ToListAsync();

                    // Counts the list already loaded, so no second query runs and the count always
                    // equals the returned list length.
                    response.UserCount = response.UserInfoList.Count();
                    // Only the token and the application config id are passed; the role id is not
                    // sent to the other service.
                    response.AuthenticationSettingList = await _otherAppServices.GetAuthSettingListByRoleId(token, request.ApplicationConfigId);
                }

                return response;
            }
            catch (Exception e)
            {
                // Only the message and exception are logged, and the request is not.
                log.Error(e.Message, e);
                return null;
            }
        }

    }
}
