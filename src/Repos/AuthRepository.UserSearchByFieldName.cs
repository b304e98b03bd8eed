/*
 * Searches active users of one application config by optional name, registration number, phone,
 * join date and occupation, and returns them with an image URL and city and township names. When
 * Rabbit.IsZawgyi reports the request as Zawgyi, the search name goes through Rabbit.Zg2Uni before
 * querying, and returned text goes through Rabbit.Uni2Zg. City and township names come from
 * _deliServices after the query, one pair of calls per user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Microsoft.EntityFrameworkCore;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Configuration;
using Auth.API.Helpers;
using Auth.API.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Http;
using System.Net.Mail;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using System.IO.Compression;
using Auth.API.Interfaces.Repos;
using System.Net.Http;
using Microsoft.AspNetCore.Http.Features;
using SearchUserResponse = Auth.API.Dtos.AuthDto.SearchUserResponse;
using SearchUserByFieldNameRequest = Auth.API.Dtos.AuthDto.SearchUserByFieldNameRequest;

namespace Auth.API.Repos {
    public partial class AuthRepository : IAuthRepository {
        public async Task<List<SearchUserResponse>> SearchUserByFieldName(SearchUserByFieldNameRequest req, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // Converting before the query keeps the Contains match on u.Name in the same form as
            // the stored names the result is later converted from.
            req.Name = isZawgyi ? Rabbit.Zg2Uni(req.Name) : req.Name;
            // An unset JoinDate is DateTime's default 0001-01-01, which formats as "01-Jan-01" and
            // makes the query skip the date filter.
            string createdDate = req.JoinDate.ToString("dd-MMM-yy");

            // The inner join with UserImage leaves out users with no image row. Each empty string
            // or zero id in the request disables its filter, so a request with only appConfigId
            // returns all active users of that config.
            var result = await (from u in _context.User
                                join i in _context.UserImage on u.Id equals i.UserId
                                where u.ApplicationConfigId == req.appConfigId
                                    && u.IsActive == true
                                    && (string.IsNullOrEmpty(req.Name) || u.Name.Contains(req.Name))
                                    && (string.IsNullOrEmpty(req.RegistrationNo) || u.UniqueId.Contains(req.RegistrationNo))
                                    && (string.IsNullOrEmpty(req.phNo) || u.PhoneNo.Contains(req.phNo))
                                    && (createdDate == "01-Jan-01" || u.CreatedDate.Date == req.JoinDate.Date)
                                    && (req.occupationId == 0 || u.OccupationId == req.occupationId)
                                select new SearchUserResponse
                                {
                                    Id = u.Id,
                                    RegistrationNo = u.UniqueId,
                                    Name = isZawgyi ? Rabbit.Uni2Zg(u.Name) : u.Name,
                                    PhoneNo = u.PhoneNo,
                                    Email = u.Email,
                                    OccupationId = u.OccupationId,
                                    Occupation = u.Occupation.Name,
                                    Url = i.MiniUrl,
                                    FacebookId = u.FacebookId,
                                    CityId = u.CityId,
                                    TownshipId = u.TownshipId,
                                    Address = u.Address,
                                    CreatedDate = u.CreatedDate,
                                    UpdatedDate = u.UpdatedDate,
                                    UserTypeId = u.UserTypeId,
                                    IsActive = u.IsActive
                                }).ToListAsync();

            if (result.Count > 0)
            {
                // Each user waits for two sequential service calls, so the time taken grows with
                // the result count, and the same token is passed to every call.
                foreach (var item in result)
                {
                    item.City = await _deliServices.GetCityName(token, item.CityId);
                    item.Township = await _deliServices.GetTownshipName(token, item.TownshipId);
                    item.City = isZawgyi ? Rabbit.Uni2Zg(item.City) : item.City;
                    item.Township = isZawgyi ? Rabbit.Uni2Zg(item.Township) : item.Township;
                }
            }
            // An empty list is returned when nothing matches.
            return result;
        }
    }
}
