/*
 * Lists the buyer accounts of one application for a customer search, optionally narrowed by birth
 * date or birth month, and attaches last-active dates fetched from another application service.
 * The database query builds the response DTOs first, and then one in-memory filter applies: name
 * or phone prefix, exact user id, exact phone number, or none. For products in
 * OrderUserByLastActiveUsedProductId, the service decides the order of the returned users, and for
 * an unfiltered list it also decides the page. Other products get their last-active dates up front
 * and are sorted and paged locally.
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
using log4net;
using Microsoft.EntityFrameworkCore;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository {
        /// <summary>
        /// The request object is changed in place so that both date fields end up non-null. A
        /// default DateTime (DateTime.MinValue) stands for "no filter", and the query tests for
        /// that value.
        /// </summary>
        public async Task<List<AuthDto.GetUserInfoResponse>> GetCustomerList(AuthDto.GetCustomerListRequest request, string token, bool isTester) {
            // Only the date part is kept, so a birth date sent as 1990-05-03 14:20 matches users
            // born on 1990-05-03.
            if (request.SearchbyDateOfBirth.HasValue) request.SearchbyDateOfBirth = request.SearchbyDateOfBirth.Value.Date;
            else request.SearchbyDateOfBirth = new DateTime();

            // Only the month of SearchbyMonth is compared later, and its day and year are ignored,
            // so any date in May selects every user born in May.
            if (request.SearchbyMonth.HasValue) request.SearchbyMonth = request.SearchbyMonth;
            else request.SearchbyMonth = new DateTime();

            // Accounts whose lowercased name starts with "norberatest" are left out unless the
            // caller is a tester.
            var users = await _context.User.Where(x => x.ApplicationConfigId == request.ApplicationConfigId
            && x.UserTypeId == (int)EnumType.UserType.Buyer
            && (request.SearchbyDateOfBirth == new DateTime() ? true : x.DateOfBirth.Value.Date == request.SearchbyDateOfBirth.Value.Date)
            && (request.SearchbyMonth == new DateTime() ? true : x.DateOfBirth.Value.Month == request.SearchbyMonth.Value.Month)
            && (isTester ? true : !(x.Name.ToLower().StartsWith("norberatest"))))
                .Select(u => new AuthDto.GetUserInfoResponse() {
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
                    Url = _context.UserImage.Where(x => x.UserId == u.Id).Select(x => x.MiniUrl).SingleOrDefault(),
                    FacebookId = u.FacebookId,
                    Address = u.Address,
                    CreatedDate = u.CreatedDate,
                    UpdatedDate = u.UpdatedDate,
                    UserTypeId = u.UserTypeId,
                    RoleId = u.RoleId,
                    IsActive = u.IsActive,
                    Language = u.Language,
                }).ToListAsync();

            // For products not in the list, last-active dates for every matched user are fetched
            // in one unpaged call before any filtering, so the local sort further down has dates
            // to work with. Users the service does not return keep their default LastActiveDate
            // and UserCount.
            if (!OrderUserByLastActiveUsedProductId.Contains(request.ApplicationConfigId)) {
                AuthDto.OrderUserByLastActiveRequest orRequest = new AuthDto.OrderUserByLastActiveRequest { Users = users.Select(x => new AuthDto.OrderUserByLastActiveUser { UserId = x.Id }).ToList() };
                var order = await _otherAppServices.OrderUserByLastActive(orRequest, token, request.ApplicationConfigId);

                foreach (var item in order) {
                    foreach (var user in users.Where(x => x.Id == item.UserId)) {
                        // UserCount here is the size of the whole unfiltered result and is set
                        // only on users the service returned; the name search below overwrites it
                        // with its filtered count.
                        user.UserCount = users.Count();
                        user.LastActiveDate = item.LastActiveDate;
                    }
                }
            }

            try {
                bool IsOrderUserByLastActiveList = false;
                if (!String.IsNullOrEmpty(request.Name)) {
                    // Null phone numbers become empty strings so that the StartsWith calls on
                    // PhoneNo in the next filter do not fail on null.
                    foreach (var user in users.Where(x => x.PhoneNo == null).ToList()) {
                        user.PhoneNo = "";
                    }
                    // Name matches ignore case. Phone matches try the stored number as it is and
                    // with dashes removed, but the search text keeps its dashes, so "0912" matches
                    // a stored "09-1234" while "09-12" does not match a stored "091234".
                    users = users.Where(x => x.Name.ToLower().StartsWith(request.Name.ToLower()) ||  x.PhoneNo.StartsWith(request.Name) || x.PhoneNo.Replace("-", "").StartsWith(request.Name)).ToList();
                    int count = users.Count();
                    // The count is taken before paging, so every page reports the total number of
                    // matches. PageNumber is 1-based: with PageNumber 3 and PageSize 10, users 21
                    // to 30 are kept.
                    users = users.Skip((request.PageNumber - 1) * request.PageSize).Take(request.PageSize).ToList();
                    foreach (var user in users) {
                        user.UserCount = count;
                    }
                }
                else if (request.UserId != 0) {
                    // The id and phone lookups are not paged and leave UserCount as it was set
                    // earlier.
                    users = users.Where(x => x.Id == request.UserId).ToList();
                }
                else if (!String.IsNullOrEmpty(request.PhoneNo)) {
                    // Dashes are removed on both sides, so a request for "09-123-456" finds a
                    // stored "09123456".
                    users = users.Where(x => x.PhoneNo != null && x.PhoneNo.Replace("-","") == request.PhoneNo.Replace("-","")).ToList();
                }
                else if (users.Count() > 0 && OrderUserByLastActiveUsedProductId.Contains(request.ApplicationConfigId)) {
                    IsOrderUserByLastActiveList = true;
                    // Here the service receives the page size and number along with all the users.
                    // Its response, in the service's order, becomes the result, and users it
                    // leaves out are dropped.
                    AuthDto.OrderUserByLastActiveRequest orRequest = new AuthDto.OrderUserByLastActiveRequest { PageSize = request.PageSize, PageNumber = request.PageNumber, Users = users.Select(x => new AuthDto.OrderUserByLastActiveUser { UserId = x.Id }).ToList() };
                    var order = await _otherAppServices.OrderUserByLastActive(orRequest, token, request.ApplicationConfigId);
                    List<AuthDto.GetUserInfoResponse> orderUsers = new List<AuthDto.GetUserInfoResponse>();
                    foreach (var odUser in order) {
                        var user = users.Where(x => x.Id == odUser.UserId).FirstOrDefault();
                        user.LastActiveDate = odUser.LastActiveDate;
                        orderUsers.Add(user);
                    }
                    return orderUsers;
                }
                else if (users.Count() > 0) {
                    // Only products outside the list reach this branch, because the branch above
                    // takes any listed product that has users. Sorting before Skip and Take makes
                    // the page follow the most recent activity.
                    users = users.OrderByDescending(x => x.LastActiveDate).Skip((request.PageNumber - 1) * request.PageSize).Take(request.PageSize).ToList();
                }
                
                // After a name, id or phone filter, the filtered users (a name search already
                // paged) are still sent for ordering, without a page, on these products.
                if (!IsOrderUserByLastActiveList && OrderUserByLastActiveUsedProductId.Contains(request.ApplicationConfigId)) {
                    AuthDto.OrderUserByLastActiveRequest orRequest = new AuthDto.OrderUserByLastActiveRequest { Users = users.Select(x => new AuthDto.OrderUserByLastActiveUser { UserId = x.Id }).ToList() };
                    var order = await _otherAppServices.OrderUserByLastActive(orRequest, token, request.ApplicationConfigId);
                    List<AuthDto.GetUserInfoResponse> orderUsers = new List<AuthDto.GetUserInfoResponse>();
                    foreach (var odUser in order) {
                        // The result follows the order the service returns, and users it leaves
                        // out are dropped.
                        var user = users.Where(x => x.Id == odUser.UserId).FirstOrDefault();
                        user.LastActiveDate = odUser.LastActiveDate;
                        orderUsers.Add(user);
                    }
                    return orderUsers;
                }
            }
            catch (Exception e) {
                // throw; rethrows the same exception with its original stack trace, so callers see
                // the failure unchanged.
                string message = e.Message;
                throw;
            }

            // Users not sent for ordering come back sorted by last active date.
            return users.OrderByDescending(x => x.LastActiveDate).ToList();
        }
    }
}
