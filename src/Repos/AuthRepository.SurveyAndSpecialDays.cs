/*
 * Repository methods on the shared `_context` for seller-account lookups, survey answers,
 * favourite flags and per-user special days, each running its own query and committing with
 * `SaveChangesAsync`. Special days are written by `AddSpecialDays`, changed by `UpdateSpecialDay`
 * and soft-deleted by `DeleteSpecialDay` through `IsActive`. `GetSpecialDays` expands the active
 * rows into yearly occurrences and mixes in the user's `DateOfBirth`, which `AddToRecord` stores.
 * Some methods turn failures into a `ResponseStatus` with code 400, while others rethrow to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Services;
using Auth.API.Dtos;
using Auth.API.Dtos.LoggerService;
using Auth.API.Models;
using Auth.API.Const;
using Auth.API.Helpers;
using AutoMapper;
using Auth.API.Interfaces.Repos;
using log4net;
using System.Reflection;
using Microsoft.Extensions.Logging;

using Microsoft.EntityFrameworkCore;


using Newtonsoft.Json;
using Amazon.S3;
using Auth.Models;
using Amazon.S3.Model;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// log4net logger named after the declaring type; it is static, so every instance of the
        /// repository shares it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Task Methods
        /// <summary>
        /// Returns `Yes` true when at least one active seller-type user has a phone number or an
        /// email equal to the single input string, so the caller can pass either form.
        /// </summary>
        public async Task<IsSellerAccountExistResponse> IsSellerAccountExist(IsSellerAccountExistRequest request)
        {
            try
            {
                var res = new IsSellerAccountExistResponse();

                res.Yes = await _context.User.AnyAsync(x =>
                                                            x.IsActive == true
                                                            && (x.PhoneNo == request.EmailOrPhoneNo || x.Email == request.EmailOrPhoneNo)
                                                            && x.UserTypeId == AuthConst.USER_TYPE_SELLER
                                                        );


                return res;
            }
            catch (Exception ex)
            {
                // Before rethrowing, the failure is logged through `_logService` with the
                // serialized request and status 500, so the request data is kept even though the
                // caller only sees the exception.
                string jsonReq = JsonConvert.SerializeObject(request);

                InfoRequest logReq = new InfoRequest();
                logReq.Description = "Error occurred processing IsSellerAccountExist at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss");
                logReq.RequestJson = jsonReq;
                logReq.PlatForm = "1";
                logReq.MethodName = "IsSellerAccountExist";
                logReq.Status = "fail";
                logReq.ActionName = "IsSellerAccountExist";
                logReq.StatusCode = ((int)StatusCode.Status500).ToString();
                logReq.IsNeedPushNotiSent = false;
                logReq.AdditionalReqJson = "";

                _logService.Error(logReq, ex);

                throw ex;
            }
        }
        /// <summary>
        /// Stores the user's birth date and Viber flag, then adds one `UserSurveyRecord` per chosen
        /// answer. Existing records are not removed, so a second call adds more rows for the same
        /// questions.
        /// </summary>
        public async Task<ResponseStatus> AddToRecord(Dtos.AuthDto.AddRecordsRequest req, int userId, int AppConfigId)
        {
            try
            {

                // Only an active user is updated; if none matches, the method falls through to the
                // 400 "Fill the answers" result without writing anything.
                User isExitUser = await _context.User.Where(x => x.Id == userId && x.IsActive == true).FirstOrDefaultAsync();
                if (isExitUser != null)
                {
                    isExitUser.DateOfBirth = req.DateOfBirth;
                    isExitUser.HasViberWithPhoneNO = req.HasViberWithPhoneNo;

                    // This save commits the user fields on their own. If `Records` turns out to be
                    // empty, the 400 is returned with the birth date and Viber flag already
                    // stored.
                    await _context.SaveChangesAsync();
                    //UserAnswer
                    if (req.Records.Count > 0)
                    {
                        foreach (Items i in req.Records)
                        {
                            // A question with selected answers gets one row per answer id; for
                            // example, `AnswerID` [3, 5] yields two rows for that question. A
                            // question with no ids gets a single free-text row instead.
                            if (i.AnswerID.Count > 0)
                            {
                                for (int j = 0; j < i.AnswerID.Count; j++)
                                {
                                    UserSurveyRecord record = new UserSurveyRecord
                                    {
                                        UserId = isExitUser.Id,
                                        QuestionId = i.QuestionID,
                                        AnswerId = i.AnswerID[j],
                                        CreatedDate = DateTime.Now,
                                        CreatedBy = userId,
                                        ApplicationConfigId = AppConfigId,
                                        IsActive = true
                                    };
                                    await _context.UserSurveyRecord.AddAsync(record);

                                }
                            }
                            else
                            {
                                // Free-text answer: `AnswerDetail` carries the text and `AnswerId`
                                // is set to 0 to mark that no predefined answer was chosen.
                                UserSurveyRecord record = new UserSurveyRecord
                                {
                                    UserId = isExitUser.Id,
                                    QuestionId = i.QuestionID,
                                    AnswerDetail = i.AnswerDetail,
                                    AnswerId = 0,
                                    CreatedDate = DateTime.Now,
                                    CreatedBy = userId,
                                    ApplicationConfigId = AppConfigId,
                                    IsActive = true
                                };
                                await _context.UserSurveyRecord.AddAsync(record);

                            }

                        }
                        // All survey rows added in the loop are committed here in one save.
                        await _context.SaveChangesAsync();



                        return new ResponseStatus
                        {
                            StatusCode = 200,
                            Message = "Answered Questions Successfully"
                        };
                    }

                }
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = "Fill the answers"
                };
            }
            catch (Exception e)
            {
                // Any exception, including a null `Records` or `AnswerID` list, is returned as a
                // 400 carrying the exception message rather than thrown.
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = e.Message
                };

            }
        }

        /// <summary>
        /// Returns the names of active users in the given app config whose name contains the search
        /// text; matching names are not de-duplicated, so the list can repeat a name.
        /// </summary>
        public async Task<GetUserNameListRespond> GetUserNameList(GetUserNameListRequest req, int appConfigId)
        {
            try
            {

                List<string> userNames = await _context.User.Where(x => x.IsActive == true
                                                                        && x.Name.Contains(req.UserName)
                                                                        && x.ApplicationConfigId == appConfigId)
                                                            .Select(x => x.Name)
                                                            .ToListAsync();

                return new GetUserNameListRespond
                {
                    UserNames = userNames
                };
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        public async Task<ResponseStatus> UpdateIsFavorite(int sellerID, int userID, bool isFav, int appConfigId)
        {
            try
            {

                // Projecting to `Id` makes `FirstOrDefaultAsync` return 0 when no active user
                // matches, which is what the `id != 0` check below relies on.
                int id = await _context.User.Where(x => x.IsActive == true && x.Id == userID).Select(x => x.Id).FirstOrDefaultAsync();
                if (id != 0)
                {
                    //UserFav
                    UserFav IsFavorited = await _context.UserFav
                                                        .Where(x => x.IsActive == true && x.UserId == userID && x.ApplicationConfigId == appConfigId)
                                                        .FirstOrDefaultAsync();

                    // The lookup is by user and app config only, not by seller, so every seller's
                    // call changes the same row and the last `isFav` written wins; `sellerID` is
                    // kept only as creator or updater.
                    if (IsFavorited == null)
                    {
                        // An inactive `UserFav` row is not matched by the query above, so in that
                        // case a new active row is created instead of the old one being
                        // reactivated.
                        UserFav addFav = new UserFav
                        {
                            UserId = userID,
                            ApplicationConfigId = appConfigId,
                            IsFavorited = isFav,
                            CreatedBy = sellerID,
                            CreatedDate = DateTime.Now,
                            UpdatedDate = null,
                            UpdatedBy = null,
                            IsActive = true,
                        };
                        await _context.UserFav.AddAsync(addFav);


                    }
                    else
                    {
                        IsFavorited.IsFavorited = isFav;
                        IsFavorited.UpdatedDate = DateTime.Now;
                        IsFavorited.UpdatedBy = sellerID;
                        IsFavorited.IsActive = true;
                    }
                    await _context.SaveChangesAsync();
                    return new ResponseStatus
                    {
                        StatusCode = 200,
                        Message = "IsFavorited updated successfully"
                    };
                }
                return new ResponseStatus
                {
                    StatusCode = 404,
                    Message = "User doesn't exits"
                };

            }
            catch (Exception e)
            {
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// The day's owner comes from `req.UserID`, while `userId` is recorded only as `CreatedBy`.
        /// This lets a caller add days for a different user.
        /// </summary>
        public async Task<ResponseStatus> AddSpecialDays(AddSpecialDayRequest req, int userId, int AppConfigId)
        {
            try
            {
                // An empty `Items` list returns 400 without touching the database; a null list
                // throws and is reported through the catch as a 400 with its message.
                if (req.Items.Count > 0)
                {
                    foreach (SpecialDays i in req.Items)
                    {
                        UserSpecialDay specialDays = new UserSpecialDay
                        {
                            UserId = req.UserID,
                            SpecialDate = i.SpecialDay,
                            Description = i.Description,
                            ApplicationConfigId = AppConfigId,
                            CreatedDate = DateTime.Now,
                            CreatedBy = userId,
                            IsActive = true
                        };

                        await _context.UserSpecialDay.AddAsync(specialDays);
                    }



                    // One save commits every queued `UserSpecialDay`, so the items are written
                    // together in a single call.
                    await _context.SaveChangesAsync();
                    return new ResponseStatus
                    {
                        StatusCode = 200,
                        Message = "Special Days Added"
                    };
                }
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = "Fill the requirements"
                };

            }
            catch (Exception e)
            {
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = e.Message
                };
            }
        }
        /// <summary>
        /// Builds a date-sorted list of occurrences of the user's special days and birthday inside
        /// the [from, to] window. Each stored date is repeated once per year, starting from the
        /// current year.
        /// </summary>
        public async Task<GetSpecialDayRespond> GetSpecialDays(GetSpecialDayRequest req, int AppConfigId)
        {

            try
            {

                DateTime today = DateTime.Now.Date;

                // Without `FromDate`, the window starts on 1 January of the current year; the
                // "1/1/" text reads as the same day whether the culture puts day or month first.
                // Supplied dates are parsed with the current culture.
                DateTime from = req.FromDate == null ? DateTime.Parse("1/1/" + DateTime.Now.Year) : DateTime.Parse(req.FromDate);
                // Without `ToDate`, the window ends on 31 December of the current year: 1 January
                // plus one year, minus one day.
                DateTime to = req.ToDate == null ? DateTime.Parse("1/1/" + DateTime.Now.Year).AddYears(1).AddDays(-1) : DateTime.Parse(req.ToDate);

                User getUser = await _context.User
                                                .Where(x => x.Id == req.UserID && x.IsActive == true)
                                                .FirstOrDefaultAsync();

                // Only the ids of the user's active rows are fetched here; each row's date and
                // description are then read by id inside the loop.
                List<int> getItem = await _context.UserSpecialDay
                                                .Where(x => x.UserId == req.UserID && x.IsActive == true)
                                                .Select(x => x.Id)
                                                .Distinct()
                                                .ToListAsync();


                List<AllSpecialDays> allDay = new List<AllSpecialDays>();
                foreach (int item in getItem)
                {
                    DateTime d = await _context.UserSpecialDay.Where(x => x.Id == item).Select(x => x.SpecialDate).FirstOrDefaultAsync();
                    // The stored date is moved into the current year; a 29 February becomes 28
                    // February when the current year has no such day. Because the loop only goes
                    // forward, no occurrence in an earlier year is produced, even when `from` is
                    // earlier.
                    DateTime specialDay = d.Date.AddYears(today.Year - d.Year);
                    // One entry is added per year until `to` is passed; for example, a window
                    // ending two years after the current one gives up to three entries for this
                    // day. Occurrences before `from` are stepped over but not added.
                    while (specialDay <= to)
                    {
                        if (specialDay >= from && specialDay <= to)
                        {
                            SpecialDays day = new SpecialDays();

                            // `SpecialDayID` is the row's own id, the same value as `item`, so
                            // callers can use it for `UpdateSpecialDay` and `DeleteSpecialDay`.
                            day.SpecialDayID = await _context.UserSpecialDay.Where(x => x.Id == item).Select(x => x.Id).FirstOrDefaultAsync();
                            day.SpecialDay = specialDay;
                            day.Description = await _context.UserSpecialDay.Where(x => x.Id == item).Select(x => x.Description).FirstOrDefaultAsync();
                            allDay.Add(new AllSpecialDays { Items = day });
                        }
                        specialDay = specialDay.AddYears(1);

                    }


                }
                //UserBirthday
                if (getUser != null && getUser.DateOfBirth.HasValue)
                {
                    // The birth date is normalised to day precision by formatting it as dd/MM/yyyy
                    // and parsing it back exactly below; the list only ever holds that one value.
                    List<string> userBirthday = new List<string>()
                    {
                        String.Format("{0:dd/MM/yyyy}", DateTime.Parse(getUser.DateOfBirth.ToString()))
                    };

                    foreach (var item in userBirthday)
                    {
                        DateTime i = DateTime.ParseExact(item, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime birthday = i.AddYears(today.Year - i.Year);

                        while (birthday <= to)
                        {
                            if (birthday >= from && birthday <= to)
                            {
                                SpecialDays day = new SpecialDays();

                                // Birthday entries use id 0 and the fixed description
                                // "UserHappyWithDay", which tells them apart from stored special
                                // days that carry real row ids.
                                day.SpecialDayID = 0;
                                day.SpecialDay = birthday;
                                day.Description = "UserHappyWithDay";
                                allDay.Add(new AllSpecialDays { Items = day });
                            }

                            birthday = birthday.AddYears(1);
                        }

                    }
                }
                // The sort is by date only; LINQ `orderby` is stable, so when a stored day and the
                // birthday fall on the same date, the stored day stays first.
                return new GetSpecialDayRespond
                {
                    SpecialDates = (from day in allDay
                                    orderby day.Items.SpecialDay
                                    select day.Items).ToList()
                };
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Changes the date and description of an active special day found by primary key.
        /// Soft-deleted or missing rows give 404, and exceptions are rethrown rather than returned
        /// as 400.
        /// </summary>
        public async Task<ResponseStatus> UpdateSpecialDay(UpdateSpecialDayRequest req, int userId, int AppConfigId)
        {
            try
            {
                int id = req.SpecialDayID;
                var specialDay = await _context.UserSpecialDay.FindAsync(id);
                if (specialDay != null && specialDay.IsActive)
                {
                    specialDay.SpecialDate = req.SpecialDate;
                    specialDay.Description = req.Description;
                    specialDay.UpdatedDate = DateTime.Now;
                    specialDay.UpdatedBy = userId;
                    specialDay.IsActive = true;

                    await _context.SaveChangesAsync();

                    return new ResponseStatus
                    {
                        StatusCode = 200,
                        Message = "Special Day Updated Successfully"
                    };
                }
                else
                {
                    return new ResponseStatus
                    {
                        StatusCode = 404,
                        Message = "Special Day Not Found"
                    };
                }
            }
            catch (Exception e)
            {
                throw e;



            }
        }
        /// <summary>
        /// Soft delete: the row is kept and `IsActive` is set to false. It then no longer appears
        /// in `GetSpecialDays` and can't be updated, and deleting it again returns 404.
        /// </summary>
        public async Task<ResponseStatus> DeleteSpecialDay(int specialDayID, int userId, int AppConfigId)
        {
            try
            {
                int id = specialDayID;
                var specialDay = await _context.UserSpecialDay.FindAsync(id);
                if (specialDay != null && specialDay.IsActive)
                {
                    specialDay.UpdatedDate = DateTime.Now;
                    specialDay.UpdatedBy = userId;
                    specialDay.IsActive = false;

                    await _context.SaveChangesAsync();
                    return new ResponseStatus
                    {
                        StatusCode = 200,
                        Message = "Special Day Deleted"
                    };
                }
                else
                {
                    return new ResponseStatus
                    {
                        StatusCode = 404,
                        Message = "Special Day Not Found"
                    };
                }

            }
            catch (Exception e)
            {
                // Unlike `UpdateSpecialDay`, failures here are reported as a 400 carrying the
                // exception message instead of being rethrown.
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = e.Message
                };
            }
        }
        #endregion

    }
}
