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

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns an empty response, not null, when the role is missing, deleted or belongs to
        /// another application; returns null only when something throws.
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
                   
                    // Test accounts are recognised only by a name prefix, compared in lower case,
                    // and are left out unless isTester is true.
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

                    response.UserCount = response.UserInfoList.Count();
                    // Settings are fetched by application, not by role id, so every role of the
                    // application gets the same list.
                    response.AuthenticationSettingList = await _otherAppServices.GetAuthSettingListByRoleId(token, request.ApplicationConfigId);
                }

                return response;
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                return null;
            }
        }

        public async Task<AuthDto.GetAllSellerResponse> GetAllSeller(int userId, int applicationConfigId, string token)
        {
            try
            {
                var response = new AuthDto.GetAllSellerResponse();

                // The requesting user must be active and hold a role that is not deleted;
                // otherwise the response stays empty with no Title.
                var u = await _context.User.Join(_context.CustomizeRole, u => u.CustomizeRoleId, cr => cr.Id, (u, cr) => new { user = u, customizeRole = cr }).Where(x => x.user.Id == userId && x.user.IsActive == true && x.customizeRole.IsDeleted == false).Select(x => new { u = x.user, cr = x.customizeRole }).FirstOrDefaultAsync();

                if (u != null)
                {
                    var url = await _otherAppServices.GetUserProfileImageFullUrl(token, u.u.Id);
                    var userList = await _context.User.Join(_context.CustomizeRole, us => us.CustomizeRoleId, cr => cr.Id, (us, cr) => new { user = us, customizeRole = cr }).Where(w => w.user.ApplicationConfigId == applicationConfigId && w.customizeRole.ApplicationConfigId == applicationConfigId && w.user.IsActive == true && w.customizeRole.IsDeleted == false && w.user.UserTypeId == 3).Select(x => new { u = x.user, cr = x.customizeRole}).ToListAsync();
                    // Sellers are users with UserTypeId 3 in this application, ordered by their
                    // role's Sorting value.
                    response.Sellers = userList.OrderBy(x => x.cr.Sorting).Select(x => new AuthDto.GetAllSellerResponseSales(x.u.Id, x.u.Name, x.u.URL, x.cr.Sorting)).ToList();

                    // The requesting user is added after sorting and without a duplicate check, so
                    // they always come last and appear twice if they are also a seller. Their
                    // image comes from the profile image service, while the other sellers use
                    // their own URL field.
                    response.Sellers.Add(new AuthDto.GetAllSellerResponseSales(u.u.Id, u.u.Name, url, u.cr.Sorting));
                    response.Title = "Sales";
                }

                return response;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }
    }
}
