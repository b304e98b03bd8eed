/*
 * Lists the active sellers of one application config and corrects each seller's online status and
 * "ago" text from a last-active timestamp fetched from another service. The results come back
 * ordered by that timestamp. The database work runs as one query, with subqueries for the mini
 * image URL, the custom role name and the role name. The last-active lookups follow afterwards,
 * one awaited call per seller.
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
using Amazon.S3;
using Amazon.S3.Model;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<List<GetAllSellerResponse>> GetAllSellers(int applicationConfigId, string token, bool isTester)
        {
            // Only active sellers are read. When isTester is false, names that start with the test
            // prefix after lowercasing are dropped. A null RoleId or CustomizeRoleId becomes 0
            // with an empty role name.
            var result = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId &&
                        x.UserTypeId == (int)EnumType.UserType.Seller &&
                        x.IsActive == true &&
                        (isTester == true ? true : x.Name.ToLower().StartsWith("norberatest") == false)).Select(x => new GetAllSellerResponse()
                        {
                            Id = x.Id,
                            Name = x.Name,
                            PhoneNo = x.PhoneNo,
                            Url = _context.UserImage.Where(u => u.UserId == x.Id).Select(u => u.MiniUrl).SingleOrDefault(),
                            RoleId = x.RoleId == null ? 0 : x.RoleId,
                            CustomizeRoleId = x.CustomizeRoleId == null ? 0 : x.CustomizeRoleId,
                            CustomizeRoleName = (x.CustomizeRoleId == null) ? "" : _context.CustomizeRole.Where(cr => cr.Id == x.CustomizeRoleId).FirstOrDefault().Name,
                            RoleName = (x.RoleId == null) ? "" : _context.Role.Where(r => r.Id == x.RoleId).Select(r => r.RoleName).SingleOrDefault(),
                            CreatedDate = x.CreatedDate,
                            IsActive = x.IsActive,
                            Ago = null
                        }).ToListAsync();

            // Lookups run one after another, so total time grows with the number of sellers.
            foreach (var item in result)
            {
                if (item.Id != 0)
                {
                    var getLastActive = await _otherAppServices.GetLastActiveByUserId(item.Id, token, applicationConfigId);
                    if (!String.IsNullOrEmpty(getLastActive))
                    {
                        // Convert.ToDateTime parses with the current culture and throws
                        // FormatException on text it cannot read, which aborts the whole list.
                        var stillActive = Convert.ToDateTime(getLastActive);
                        var difference = DateTime.Now.Subtract(stillActive).TotalMinutes;
                        // The cast truncates, so 5.9 minutes counts as 5 and the seller stays
                        // active; 6 minutes marks them inactive.
                        if ((int)difference > 5)
                        {
                            item.IsActive = false;
                            item.Ago = _Services.GetPrettyDate(stillActive);
                        }
                        else
                        {
                            item.IsActive = true;
                            item.Ago = "";
                        }

                        // getLastActive is non-empty here, so the parsed time is always used.
                        // Sellers without a value never get LastActiveDate set.
                        item.LastActiveDate = getLastActive != null ? Convert.ToDateTime(getLastActive) : item.CreatedDate;
                    }
                }
            }

            // Ascending order, so the longest-inactive sellers come first.
            return result.OrderBy(x => x.LastActiveDate).ToList();
        }
    }
}
