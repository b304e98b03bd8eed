using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Models;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<List<AuthDto.GetCurrentUserResponse>> GetOrderUser(string ids, int applicationConfigId,
            string token)
        {
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // int.Parse throws FormatException on any non-numeric entry, including the empty entry
            // that an empty or trailing-comma string produces.
            var userIds = ids.Split(',').Select(int.Parse).ToArray();
            var today = DateTime.Today;
            // Month and year are compared together, so a user created in the same month of an
            // earlier year is excluded.
            var users = await _context.User.Where(x => userIds.Contains(x.Id) && x.ApplicationConfigId == applicationConfigId &&
                                                       x.IsActive == true && x.CreatedDate.Month == today.Month &&
                                                       x.CreatedDate.Year == today.Year)
                .Select(u => new AuthDto.GetCurrentUserResponse()
                {
                    Id = u.Id,
                    RegistrationNo = u.UniqueId,
                    Name = isZawgyi ? Rabbit.Uni2Zg(u.Name) : u.Name,
                    PhoneNo = u.PhoneNo,
                    Email = u.Email,
                    OccupationId = u.OccupationId,
                    Occupation = u.Occupation.Name,
                    Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                    FacebookId = u.FacebookId,
                    CityId = u.CityId,
                    TownshipId = u.TownshipId,
                    Address = isZawgyi ? Rabbit.Uni2Zg(u.Address) : u.Address,
                    CreatedDate = u.CreatedDate,
                    UpdatedDate = u.UpdatedDate,
                    UserTypeId = u.UserTypeId,
                    IsActive = u.IsActive
                }).ToListAsync();

            if (users.Count > 0)
            {
                foreach (var u in users)
                {
                    // Each user costs two sequential remote lookups, so the time grows linearly
                    // with the result count.
                    u.City = await _deliServices.GetCityName(token, u.CityId);
                    u.Township = await _deliServices.GetTownshipName(token, u.TownshipId);
                    // Names are converted only after lookup, because they come back from the
                    // remote service, not from the query.
                    u.City = isZawgyi ? Rabbit.Uni2Zg(u.City) : u.City;
                    u.Township = isZawgyi ? Rabbit.Uni2Zg(u.Township) : u.Township;
                }
            }

            return users;
        }

        public async Task<List<AuthDto.GetUserInfoResponse>> GetCustomerList(AuthDto.GetCustomerListRequest request,
            string token, bool isTester)
        {
            var isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var today = DateTime.Today;
            var pageNoOne = request.PageNoOne;
            var load = request.Load;
            // IsNew compares whole days against today's midnight. A user created seven days ago at
            // any hour still counts as new.
            var users = await _context.User
                .Where(x =>
                    x.ApplicationConfigId == request.ApplicationConfigId && x.IsActive == true &&
                    x.UserTypeId == request.UserTypeId && (request.UserTypeId == (int) UserType.Customer ||
                                                           request.UserTypeId == (int) UserType.Seller))
                .Select(u => new AuthDto.GetUserInfoResponse()
                {
                    Id = u.Id,
                    RegistrationNo = u.UniqueId,
                    Name = u.Name,
                    PhoneNo = u.PhoneNo,
                    Email = u.Email,
                    Gender = u.GenderId == 1 ? "male" : "female",
                    Nrc = u.NrcId == 1
                        ? "ဧရိယာ(၁) - ဧရိယာ(" + u.StateNo.ToString() + ")/" + u.Township.Name + "(" +
                          u.RandomAlphabeticId + u.RandomNumericId + ")"
                        : u.Nrc,
                    DateOfBirth = u.DateOfBirth,
                    RoleId = u.RoleId,
                    ParentId = u.ParentId,
                    OccupationId = u.OccupationId,
                    CompanyTypeId = u.CompanyTypeId,
                    BusinessTypeId = u.BusinessTypeId,
                    BusinessOtherType = u.BusinessOtherType,
                    CompanyName = u.CompanyName,
                    CompanyAddress = u.CompanyAddress,
                    SellerQualityId = u.SellerQualityId,
                    Commission = u.Commission,
                    FacebookId = u.FacebookId,
                    ProfileUrl = u.ProfileUrl,
                    CityId = u.CityId,
                    TownshipId = u.TownshipId,
                    Address = u.Address,
                    LanguageName = u.Language.Name,
                    CurrencyName = u.Currency.Name,
                    CreatedDate = u.CreatedDate,
                    UpdatedDate = u.UpdatedDate,
                    UserTypeId = u.UserTypeId,
                    IsActive = u.IsActive,
                    BusinessTypeName = u.BusinessType.Name,
                    CompanyTypeName = u.CompanyType.Name,
                    IsNew = (today - u.CreatedDate).Days <= 7
                }).OrderByDescending(x => x.Id)
                .Skip(pageNoOne)
                .Take(load)
                .ToListAsync();

            if (users.Count > 0)
            {
                foreach (var u in users)
                {
                    u.City = isZawgyi ? Rabbit.Uni2Zg(u.City) : u.City;
                    u.Township = isZawgyi ? Rabbit.Uni2Zg(u.Township) : u.Township;
                }
            }

            if (request.UserTypeId == (int) UserType.Agent)
            {
                var orderUsers = new List<AuthDto.OrderUserByLastActiveUser>();
                var registationNumbers = string.Empty;

                if (users.Count > 0)
                    foreach (var mi in users)
                        registationNumbers = registationNumbers + mi.RegistrationNo + ",";

                // This drops the trailing separator. For example, "A1,B2," becomes "A1,B2".
                registationNumbers = registationNumbers.TrimEnd(',');
                var req = new AuthDto.OrderUserByLastActiveRequest
                {
                    RegistrationNumbers = registationNumbers,
                    IsTester = isTester
                };
                // The remote call is skipped when there are no registration numbers. orderUsers
                // then stays empty and the unpaged user list is returned unchanged.
                if (!string.IsNullOrEmpty(registationNumbers))
                    orderUsers = await _deliServices.GetOrderUsersByLastActive(req, token);

                var userList = new List<AuthDto.GetUserInfoResponse>();

                if (orderUsers.Count > 0)
                {
                    ViewModel.CommonConstant.commonLogger?.LogInformation("Count: " + orderUsers.Count);
                    try
                    {
                        // This keeps the order of users and matches each one by RegistrationNo
                        // against UserId. A matched user becomes a reduced copy without
                        // registration number or type fields. An unmatched user falls back to its
                        // full original record.
                        users.ForEach(a =>
                            userList.Add(orderUsers.Where(b => b.UserId == a.RegistrationNo)
                                             .Select(h => new AuthDto.GetUserInfoResponse()
                                             {
                                                 Id         = a.Id,
                                                 Name       = a.Name,
                                                 PhoneNo    = a.PhoneNo,
                                                 Email      = a.Email,
                                                 Nrc        = a.Nrc,
                                                 ProfileUrl = a.ProfileUrl,
                                                 CityId     = a.CityId,
                                                 TownshipId = a.TownshipId,
                                                 Address    = a.Address,
                                                 IsActive   = a.IsActive
                                             }).FirstOrDefault() ??
                                         users.Where(b => b.RegistrationNo == a.RegistrationNo).AsEnumerable().FirstOrDefault())
                        );
                    }
                    catch (Exception e)
                    {
                        // Only the stack trace is logged. The userList built up to the failure
                        // point is still returned.
                        ViewModel.CommonConstant.commonLogger?.LogError("Exception: " + e.StackTrace);
                    }

                    return userList;
                }
            }

            return users;
        }
    }
}
