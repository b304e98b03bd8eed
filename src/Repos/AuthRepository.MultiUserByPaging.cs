/*
 * Builds one page of user records from a comma-separated id list, filtering and projecting in the
 * database and then adding city and township names from the delivery service. The page is cut in
 * memory only after every match has been enriched and counted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Auth.API.Interfaces.Repos;
using Microsoft.EntityFrameworkCore;
using Auth.API.Models;
using Auth.API.Context;
using Auth.API.Dtos;
using System.Security.Cryptography;
using System.Net.Mail;
using Auth.API.Dtos.AuthDto;
using QRCoder;
using System.Drawing.Imaging;
using RestSharp;
using Newtonsoft.Json;
using Auth.API.Helpers;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Returns one page of the matching users for request.ApplicationConfigId. Non-testers
        /// never see users whose lowercased name starts with "norberatest", and inactive users
        /// appear only when IsShowAllUser is true.
        /// </summary>
        public async Task<List<GetMultiUserResponse>> GetMultiUsers(GetMultiUserRequest request, string token, bool isTester)
        {
            // int.Parse throws a FormatException on any blank or non-numeric entry, so "3,,5"
            // fails, while repeated ids only match once.
            var userIds = request.Ids.Split(',').Select(int.Parse).ToArray();
            // Filter and projection run as one query, and Url is null when a user has no image
            // row.
            var users = await _context.User.Where(x => userIds.Contains(x.Id)
                                                        && (isTester ? true : !(x.Name.ToLower().StartsWith("norberatest")))
                                                        && x.ApplicationConfigId == request.ApplicationConfigId
                                                        && (request.IsShowAllUser == true ? true : (x.IsActive == true)))
            .Select(u => new GetMultiUserResponse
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
                Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.Url).SingleOrDefault(),
                FacebookId = u.FacebookId,
                Address = u.Address,
                CreatedDate = u.CreatedDate,
                UpdatedDate = u.UpdatedDate,
                UserTypeId = u.UserTypeId,
                IsActive = u.IsActive
            })
           .ToListAsync();

            if (users.Count() > 0)
            {
                // Two awaited service calls are made one after another for each matched user, not
                // just for the users on the returned page.
                foreach (var data in users)
                {
                    data.City = await _deliServices.GetCityName(token, data.CityId);
                    data.Township = await _deliServices.GetTownshipName(token, data.TownshipId);
                    // TotalCount is the count before paging, e.g. 25 matches, PageSize 10 and
                    // PageNumber 3 skip 20 and return 5 rows, each with TotalCount 25.
                    data.TotalCount = users.Count();
                }

                users = users.Skip((request.PageNumber - 1) * request.PageSize)
                .Take(request.PageSize)
                .ToList();

            }

            // An empty match list comes back empty without paging.
            return users;
        }
    }
}
