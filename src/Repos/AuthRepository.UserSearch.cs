/*
 * Finds active buyer users of one application config and returns one page of results. Optional
 * filters are ids, name, registration number, join date and occupation. When Rabbit.IsZawgyi is
 * true, the request name is converted with Zg2Uni, and output names, addresses, cities and
 * townships are converted with Uni2Zg. After the query, _deliServices fills each result's city and
 * township names using the caller's token.
 */
using Auth.API.Interfaces.Repos;
using u = Auth.API.Models.User;
using ui = Auth.API.Models.UserImage;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthDto = Auth.API.Dtos.AuthDto;
using Microsoft.AspNetCore.Http;
using System.Data;
using Auth.API.Helpers;
using Auth.API.Dtos;
using AutoMapper;

namespace Auth.API.Repos {
    public partial class AuthRepository : IAuthRepository {
        public async Task<List<AuthDto.SearchUserResponse>> SearchUsers (string token, AuthDto.SearchUserRequest req) {
            bool isZawgyi = Rabbit.IsZawgyi (_httpContextAccessor);
            req.Name = isZawgyi ? Rabbit.Zg2Uni (req.Name) : req.Name;
            // A default JoinDate formats as "01-Jan-01", which the query treats as "no date
            // filter".
            var createdDate = req.JoinDate.ToString ("dd-MMM-yy");
            var userIds = new int[0];
            // ids is comma-separated, and int.Parse throws on any blank or non-numeric entry, such
            // as the empty item in "3,,4".
            if (!string.IsNullOrEmpty (req.ids)) userIds = req.ids.Split (',').Select (int.Parse).ToArray ();
            // The inner join drops users with no image and repeats a user once per image. Ordering
            // by user id, then image id, keeps pages stable. For example, page 3 with count 10
            // skips 20 rows.
            var users = await (from u in _context.User join i in _context.UserImage on u.Id equals i.UserId
                where u.UserTypeId == (int)EnumType.UserType.Buyer && u.ApplicationConfigId == req.appConfigId && u.IsActive == true && (userIds.Count () == 0 || userIds.Contains (u.Id)) &&
                    (string.IsNullOrEmpty (req.Name) || u.Name.Contains (req.Name)) &&
                    (string.IsNullOrEmpty (req.RegistrationNo) || u.UniqueId.Contains (req.RegistrationNo)) &&
                    (createdDate == "01-Jan-01" || u.CreatedDate.Date == req.JoinDate.Date) &&
                    (req.occupationId == 0 || u.OccupationId == req.occupationId) orderby u.Id, i.Id select new AuthDto.SearchUserResponse { Id = u.Id, RegistrationNo = u.UniqueId, Name = isZawgyi ? Rabbit.Uni2Zg (u.Name) : u.Name, PhoneNo = u.PhoneNo, DateofBirth = u.DateOfBirth, Email = u.Email, OccupationId = u.OccupationId, Occupation = u.Occupation.Name, Url = i.MiniUrl, FacebookId = u.FacebookId, CityId = u.CityId, TownshipId = u.TownshipId, Address = isZawgyi ? Rabbit.Uni2Zg (u.Address) : u.Address, CreatedDate = u.CreatedDate, UpdatedDate = u.UpdatedDate, UserTypeId = u.UserTypeId, IsActive = u.IsActive
            }).Skip ((req.page - 1) * req.count).Take (req.count).ToListAsync ();
            if (users.Count > 0) {
                foreach (var user in users) {
                    // Each user needs two awaited service calls, made one after another.
                    user.City = await _deliServices.GetCityName (token, user.CityId);
                    user.Township = await _deliServices.GetTownshipName (token, user.TownshipId);
                    user.City = isZawgyi ? Rabbit.Uni2Zg (user.City) : user.City;
                    user.Township = isZawgyi ? Rabbit.Uni2Zg (user.Township) : user.Township;
                }
            }
            return users;
        }
    }
}
