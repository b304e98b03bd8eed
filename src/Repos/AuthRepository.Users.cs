/*
 * Returns one page of active users for an application config, filtered by name, favorite flag and
 * creation date, along with the total match count. It reads the `UserFav` and `User` sets through
 * the shared `_context`. The favorited user IDs are loaded first and feed the filter. The database
 * then counts and loads every match, and sorting and paging happen in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Interfaces;
using Auth.API.Interfaces.Repos;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        #region Run Sp or Query
        async Task<AuthDto.GetUsersRespond> IAuthRepository.GetUsers(int appConfigId, AuthDto.GetUsersRequest req)
        {
            try
            {
                int total = 0;
                var users = new List<AuthDto.Users>();

                // The filter is replaced on the request itself, so the predicates below always
                // have an object to read.
                if (req.UsersFilter == null)
                {
                    req.UsersFilter = new AuthDto.UsersFilter();
                }

                // This list is materialized before the queries so both can test membership against
                // it. The favorite condition matches only users whose ID appears here.
                var FavoriteduserIds = await _context.UserFav.Where(x => x.IsActive == true && x.IsFavorited == true && x.ApplicationConfigId == appConfigId).Select(x => x.UserId).ToListAsync();

                // The count runs the same predicate as the query below with no paging, so
                // `TotalItems` covers every match. Each part passes everything when its filter
                // value is null or false.
                total = await _context.User.Where(x => x.IsActive == true && x.ApplicationConfigId == appConfigId
                  && (req.UsersFilter.Name == null ? true : x.Name.Contains(req.UsersFilter.Name))
                  && (req.UsersFilter.IsFavorite == false ? true : FavoriteduserIds.Contains(x.Id))
                  && (req.UsersFilter.SurveyDate == null ? true : x.CreatedDate == req.UsersFilter.SurveyDate)).CountAsync();

                var filteredUsers = _context.User.Where(x => x.IsActive == true && x.ApplicationConfigId == appConfigId
                  && (req.UsersFilter.Name == null ? true : x.Name.Contains(req.UsersFilter.Name))
                  && (req.UsersFilter.IsFavorite == false ? true : FavoriteduserIds.Contains(x.Id))
                  && (req.UsersFilter.SurveyDate == null ? true : x.CreatedDate == req.UsersFilter.SurveyDate));

                // `IsFavorite` comes from the user's first active `UserFav` row, without checking
                // the application config. It is false when no such row exists.
                users = await filteredUsers.Select(x => new AuthDto.Users { UserId = x.Id, UserName = x.Name, SurveyDate = x.CreatedDate, IsFavorite = this._context.UserFav.Where(f => f.IsActive == true && f.UserId == x.Id).Select(f => f.IsFavorited).FirstOrDefault() }).ToListAsync();

                // Paging skips `(PageNumber - 1) * PageSize` items. For example, page 3 with size
                // 10 skips 20 and returns items 21 to 30.
                switch (req.OrderBy)
                {
                    case (int)AuthDto.GetUsersOrderBy.SurveyDateASC:
                        users = users.OrderBy(x => x.SurveyDate).Skip((req.PageNumber - 1) * req.PageSize).Take(req.PageSize).ToList();
                        break;

                    case (int)AuthDto.GetUsersOrderBy.SurveyDateDSC:
                        users = users.OrderByDescending(x => x.SurveyDate).Skip((req.PageNumber - 1) * req.PageSize).Take(req.PageSize).ToList();
                        break;

                    case (int)AuthDto.GetUsersOrderBy.UserNameASC:
                        users = users.OrderBy(x => x.UserName).Skip((req.PageNumber - 1) * req.PageSize).Take(req.PageSize).ToList();
                        break;

                    case (int)AuthDto.GetUsersOrderBy.UserNameDSC:
                        users = users.OrderByDescending(x => x.UserName).Skip((req.PageNumber - 1) * req.PageSize).Take(req.PageSize).ToList();
                        break;
                }

                // `PageItems` counts only the users on this page, while `TotalItems` is the count
                // from before paging.
                var list = new AuthDto.GetUsersRespond { Users = users, TotalItems = total, PageItems = users.Count, PageNumber = req.PageNumber };
                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
