using Auth.API.Interfaces.Repos;
using Auth.API.Dtos;
using Auth.API.Constants;
using Auth.API.Models;
using Auth.API.Exceptions;
using Auth.API.Helpers;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns one page of the token's client's users whose user name, full name or employee
        /// code contains the keyword; a null keyword matches every user of that client.
        /// </summary>
        public async Task<List<AuthDto.SearchUserResponse>> SearchUserByFieldName (AuthDto.SearchUserByFieldNameRequest req, string token)
        {
            string clientId = await GetClientByToken(token);

            // Paging assumes PageNumber starts at 1: PageSize 20, PageNumber 3 skips 40 rows and
            // takes the next 20. Ordering by UserId keeps pages stable between calls.
            var searchResult = await _context.Users.Where( u => req.KeyWord == null ||
                                                                u.UserName.Contains(req.KeyWord) ||
                                                                u.FullName.Contains(req.KeyWord) ||
                                                                (u.EmployeeCode).ToString().Contains(req.KeyWord))
                                                    .Where( u => u.ClientId == clientId)
                                                    .OrderBy( u => u.UserId)
                                                    .Skip( (req.PageSize) * (req.PageNumber - 1))
                                                    .Take(req.PageSize)
                                                    .Select (u => new AuthDto.SearchUserResponse(){
                                                                    UserId = u.UserId,
                                                                    UserName = u.UserName,
                                                                    FullName = u.FullName,
                                                                    EmpCode = u.EmployeeCode,
                                                                    Email = u.Email,
                                                                    IsSsoConfigured = u.IsSsoConfigured
                                                                })
                                                    .ToListAsync();
            // Roles are fetched one awaited query per user after the page is loaded, so a page of
            // 20 costs 20 further lookups.
            foreach(var user in searchResult)
            {
                string rolestring = await GetUserRoleStringByUserId(user.UserId);
                user.Role = rolestring;
            }

            return searchResult;
        }
    }
}
