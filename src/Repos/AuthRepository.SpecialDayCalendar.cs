/*
 * Builds a calendar of special days and birthdays for active users of one application config,
 * grouped per day as "d-MMM" entries with a flag for today. The request picks one of four paths:
 * seven days from now, seven days forward or backward from a given start, every day of the current
 * year holding an entry for users whose name contains a search text, or a single filter date.
 * Every path matches stored dates on day and month only, so an entry recurs each year whatever its
 * stored year. Each day's entries come from the UserSpecialDay table plus users born on that day,
 * queried through the shared _context one day at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Interfaces.Repos;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{  
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Get the special days and birthdays of the users under the application config
        /// </summary>
        public async Task<AuthDto.GetSpecialDayRespond> GetSpecialDay(int AppConfigId, AuthDto.GetSpecialDayRequest req)
        {
            // Any exception raised by the queries below leaves through the catch at the end and
            // reaches the caller; no partial response is returned.
            try
            {

                // Dates collects one entry per reported day, in the order the days are visited.
                // myListOfSpecialDay is reassigned to a new list for each day, so every Dates
                // entry keeps its own list.
                var Dates = new List<AuthDto.Dates>();
                var myListOfSpecialDay = new List<AuthDto.SpecialDayRespond>();
                //Check Date and User Name is not null
                if (req.SpecialDayFilter == null)
                {
                    // The request object itself is changed here, so a missing filter is treated
                    // like an empty one and falls into the seven-day view below.
                    req.SpecialDayFilter = new AuthDto.SpecialDayFilter();
                }

                // Branch choice: with no date and no user name the seven-day view runs; a user
                // name wins even when a date is also set; only a date with no user name reaches
                // the last branch.
                if (req.SpecialDayFilter.Date == null && req.SpecialDayFilter.UserName == null)
                {
                    // Without a start date the window starts at the current moment rather than at
                    // midnight.
                    if (!req.StartDate.HasValue)
                    {
                        // The time of day is kept on startDate, endDate and every generated day;
                        // only the day and month of each are used in matching, but the response's
                        // StartDate and EndDate carry that time.
                        var startDate = DateTime.Now;
                        // Six days added to the first gives seven days inclusive: a start of 10
                        // Mar 14:00 ends at 16 Mar 14:00, and the loop yields 10 Mar to 16 Mar.
                        var endDate = startDate.AddDays(6);
                        var dateList = new List<DateTime>();
                        // Both ends share the same time of day, so the <= test admits the last day
                        // as well.
                        for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                            dateList.Add(date);

                        //set next seven days from the current date if startdate and enddate are null
                        foreach (DateTime d in dateList)
                        {
                            // //Get Specail Day Based on the date and app config id the user under.
                            myListOfSpecialDay = await _context.UserSpecialDay
                            .Where(x => x.IsActive == true
                            && x.SpecialDate.Day == d.Day
                            && x.SpecialDate.Month == d.Month
                            && x.ApplicationConfigId == AppConfigId)
                            .Select(x => new AuthDto.SpecialDayRespond
                            {
                                UserID = x.UserId,
                                UserName = _context.User.Where(u => u.IsActive == true && u.Id == x.UserId).Select(x => x.Name).FirstOrDefault(),
                                SpecialDayID = x.Id,
                                SpecialDate = x.SpecialDate,
                                Description = x.Description
                            }).Distinct().ToListAsync();

                            // Get User Birthday Based on the date and app config id the user under.
                            var userIds = await _context.User
                            .Where(x => x.IsActive == true
                            && x.DateOfBirth.Value.Day == d.Day
                            && x.DateOfBirth.Value.Month == d.Month
                            && x.ApplicationConfigId == AppConfigId)
                            .Select(x => x.Id)
                            .ToListAsync();

                            // Each id is read again below to turn it into a birthday entry; the
                            // ids come only from active users of this application config born on
                            // this day and month.
                            if (userIds != null)
                            {
                                foreach (var id in userIds)
                                {
                                    // Birthday entries are appended after the day's special days;
                                    // SpecialDayID is not set on them and Description is the fixed
                                    // text "Birthday".
                                    var data = await _context.User.Where(x => x.IsActive == true
                                    && x.DateOfBirth.Value.Day == d.Day
                                    && x.DateOfBirth.Value.Month == d.Month
                                    && x.Id == id)
                                    .Select(x =>
                                        new AuthDto.SpecialDayRespond
                                        {
                                            UserID = x.Id,
                                            UserName = x.Name,
                                            SpecialDate = x.DateOfBirth,
                                            Description = "Birthday"
                                        }).FirstOrDefaultAsync();

                                    // The day's list now holds special days first and birthdays
                                    // after them.
                                    myListOfSpecialDay.Add(data);
                                }
                            }
                            //Check date and return Today Booleen
                            bool isToday = false;
                            // Comparing the date parts ignores the time carried by d, so the first
                            // day of a window started now is flagged as today.
                            if (d.Date == DateTime.Today)
                            {
                                isToday = true;
                            }
                            // The label holds day and short month name, e.g. 5 March renders as
                            // "5-Mar" under an English culture; the year is dropped.
                            var myDates = new AuthDto.Dates
                            {
                                Date = d.ToString("d-MMM"),
                                IsToday = isToday,
                                SpecialDays = myListOfSpecialDay
                            };
                            Dates.Add(myDates);
                        }
                        // The response bounds are the first and last day of the window, both with
                        // the time of the call.
                        var response = new AuthDto.GetSpecialDayRespond
                        {
                            Dates = Dates,
                            StartDate = startDate,
                            EndDate = endDate
                        };
                        // Returns the seven days in ascending order, one entry per day even when
                        // that day has no matches.
                        return response;
                    }
                    else{
                        // The supplied start keeps whatever time of day it carries.
                        DateTime date_orig = req.StartDate.Value;
                        // This initial value is replaced in both arms below before it is read.
                        DateTime endDate = new DateTime();
                        var dateList = new List<DateTime>();
                        // Only an Action of exactly 1 moves forward; any other value, including 0,
                        // takes the backward arm.
                        if(req.Action==1)
                        {
                        // Forward: a start of 10 Mar gives the days 10 Mar to 16 Mar.
                        endDate = date_orig.AddDays(6);
                        for (DateTime day = date_orig; day <= endDate; day = day.AddDays(1))
                            dateList.Add(day);
                        }
                        else
                        {
                        // Backward: the window ends on the given start day, so a start of 10 Mar
                        // becomes 4 Mar, and 10 Mar is the last day listed.
                        date_orig = date_orig.AddDays(-6); 
                        endDate = date_orig.AddDays(6);
                        // The shifted start is also what the response reports as StartDate, so a
                        // caller paging back can pass it in again to move another week.
                        dateList = new List<DateTime>();
                        for (DateTime day = date_orig; day <= endDate; day = day.AddDays(1))
                            dateList.Add(day);
                        }
                        //only through x days from the current date if action = 1 - forward if action = -1 backward
                        foreach (DateTime d in dateList)
                        {
                            // //Get Specail Day Based on the date and app config id the user under.
                            myListOfSpecialDay = await _context.UserSpecialDay
                            .Where(x =>x.IsActive == true
                            && x.SpecialDate.Day == d.Day
                            && x.SpecialDate.Month == d.Month
                            && x.ApplicationConfigId == AppConfigId)
                            .Select(x => new AuthDto.SpecialDayRespond
                            {
                                UserID = x.UserId,
                                UserName = _context.User.Where(u => u.IsActive == true && u.Id == x.UserId).Select(x => x.Name).FirstOrDefault(),
                                SpecialDayID = x.Id,
                                SpecialDate = x.SpecialDate,
                                Description = x.Description
                            }).Distinct().ToListAsync();

                            // Get User Birthday Based on the date and app config id the user under.
                            var userIds = await _context.User
                            .Where(x => x.IsActive == true
                            && x.DateOfBirth.Value.Day == d.Day
                            && x.DateOfBirth.Value.Month == d.Month
                            && x.ApplicationConfigId == AppConfigId)
                            .Select(x => x.Id)
                            .ToListAsync();

                            // Same per-day assembly as the seven-day view without a start date:
                            // special days first, then one "Birthday" entry per user born on the
                            // day.
                            if (userIds != null)
                            {
                                foreach (var id in userIds)
                                {
                                    var data = await _context.User.Where(x => x.IsActive == true
                                    && x.DateOfBirth.Value.Day == d.Day
                                    && x.DateOfBirth.Value.Month == d.Month
                                    && x.Id == id)
                                    .Select(x =>
                                        new AuthDto.SpecialDayRespond
                                        {
                                            UserID = x.Id,
                                            UserName = x.Name,
                                            SpecialDate = x.DateOfBirth,
                                            Description = "Birthday"
                                        }).FirstOrDefaultAsync();

                                    myListOfSpecialDay.Add(data);
                                }
                            }
                            //Check date and return Today Booleen
                            bool isToday = false;
                            // As above, only the date part decides the today flag.
                            if (d.Date == DateTime.Today)
                            {
                                isToday = true;
                            }
                            var myDates = new AuthDto.Dates
                            {
                                Date = d.ToString("d-MMM"),
                                IsToday = isToday,
                                SpecialDays = myListOfSpecialDay
                            };
                            Dates.Add(myDates);
                        }
                        // StartDate and EndDate here are the bounds of the window actually listed,
                        // after any backward shift.
                        var response = new AuthDto.GetSpecialDayRespond
                        {
                            Dates = Dates,
                            StartDate = date_orig,
                            EndDate = endDate
                        };
                        return response;
                    }
                }
                else if (req.SpecialDayFilter.UserName != null)
                {
                    //Create dates from the sart of the year
                    var startDateOfTheYear = new DateTime(DateTime.Now.Year, 1, 1);
                    // The current calendar year, 1 Jan to 31 Dec, giving 365 days or 366 in a leap
                    // year; a 29 Feb entry can only show up in a leap year.
                    var endDateOfTheYear = new DateTime(startDateOfTheYear.Year, 12, 31);

                    // Every day of the year is listed here, but the loop below adds only the days
                    // on which a matched user has an entry.
                    var dateList = new List<DateTime>();
                    //Adding all the day for thsi year
                    for (DateTime date = startDateOfTheYear; date <= endDateOfTheYear; date = date.AddDays(1))
                        dateList.Add(date);
                    //Search user name under that applicatin config id in User Table
                    var myData = await _context.User
                    .Where(x => x.IsActive == true
                    && x.Name.Contains(req.SpecialDayFilter.UserName)
                    && x.ApplicationConfigId == AppConfigId)
                    .Select(x => x.Id).ToListAsync();

                    // Each id here is an active user of this application config whose name
                    // contains the search text as a substring, so one search can match several
                    // users.
                    if (myData == null)
                    {
                        var notFound = new AuthDto.GetSpecialDayRespond
                        {
                            Dates = new List<AuthDto.Dates>()
                        };
                        return notFound;
                    }
                    else
                    {
                        // Users are handled one after another, each walking the full year, so the
                        // same calendar day can appear several times in Dates, once per user with
                        // an entry on it, and the list is ordered by user first and then by date.
                        foreach (var item in myData)
                        {
                            //Only get list of days where userid is equal to userId
                            var myDates = await _context.UserSpecialDay.Where(x =>
                            x.IsActive == true
                            && x.UserId == item).Select(x => x.SpecialDate.ToString("d-MMM")).Distinct().ToListAsync();

                            // Get User Birthday Based on the date and app config id the user under.
                            var userBirthday = await _context.User
                            .Where(x => x.IsActive == true
                            && x.Id == item)
                            .Select(x => x.DateOfBirth).FirstOrDefaultAsync();

                            foreach (var d in dateList)
                            {
                                // A user with no date of birth matches on special days only.
                                // The test compares "d-MMM" strings, so any year matches;
                                // the culture's month names decide the strings on both sides, and
                                // they agree because both come from the same formatting call.
                                if (myDates.Contains((d.ToString("d-MMM"))) || (userBirthday?.ToString("d-MMM") == d.ToString("d-MMM")))
                                {
                                    // Birthday rows in this branch get SpecialDayID 0 and the
                                    // description "User Birthday", which sets them apart from the
                                    // "Birthday" text used by the other branches.
                                    myListOfSpecialDay = await _context.UserSpecialDay.Where(x =>
                                    (x.IsActive == true
                                    && x.SpecialDate.Day == d.Day
                                    && x.SpecialDate.Month == d.Month
                                    && x.UserId == item) ||
                                    (userBirthday.HasValue && d.Day == userBirthday.Value.Day && d.Month == userBirthday.Value.Month)) // Add user birthay to the list
                                    .Select(x => new AuthDto.SpecialDayRespond
                                    {
                                        UserID = item,
                                        UserName = _context.User.Where(u => u.IsActive == true && u.Id == item).Select(x => x.Name).FirstOrDefault(),
                                        SpecialDayID = userBirthday.HasValue && d.Day == userBirthday.Value.Day && d.Month == userBirthday.Value.Month ? 0 : x.Id, //id 0 for identifyng after
                                        SpecialDate = userBirthday.HasValue && d.Day == userBirthday.Value.Day && d.Month == userBirthday.Value.Month ? _context.User.Where(u => u.IsActive == true && u.Id == item).Select(u => u.DateOfBirth).FirstOrDefault() : x.SpecialDate,
                                        Description = userBirthday.HasValue && d.Day == userBirthday.Value.Day && d.Month == userBirthday.Value.Month ? "User Birthday" : x.Description
                                    }).Distinct().ToListAsync();

                                    //Check date and return Today Booleen
                                    bool isToday = false;
                                    // The date part of d is compared, so the entry for today's
                                    // date is flagged.
                                    if (d.Date == DateTime.Today)
                                    {
                                        isToday = true;
                                    }

                                    //Add the data day by day
                                    var _myDates = new AuthDto.Dates
                                    {
                                        Date = d.ToString("d-MMM"),
                                        IsToday = isToday,
                                        SpecialDays = myListOfSpecialDay
                                    };
                                    // Days with nothing for this user are skipped, unlike the
                                    // date-window views, which report every day.
                                    Dates.Add(_myDates);
                                }

                            }
                        }
                        //Response
                        var response = new AuthDto.GetSpecialDayRespond
                        {
                            Dates = Dates
                        };
                        // Only Dates is set here; StartDate and EndDate are left unset for a name
                        // search.
                        return response;
                    }
                }
                else
                {
                    // This branch is reached only when the date is set and the user name is not,
                    // so Value always has a date here.
                    var myDate = req.SpecialDayFilter.Date.Value;

                    // Get User Birthday Based on the date and app config id the user under.
                    var userIds = await _context.User
                    .Where(x => x.IsActive == true
                    && x.DateOfBirth.Value.Day == myDate.Day
                    && x.DateOfBirth.Value.Month == myDate.Month
                    && x.ApplicationConfigId == AppConfigId)
                    .Select(x => x.Id)
                    .ToListAsync();

                    //Get Specail Day Based on the date and app config id the user under.
                    myListOfSpecialDay = await _context.UserSpecialDay
                    .Where(x => x.IsActive == true
                    && x.SpecialDate.Day == myDate.Day
                    && x.SpecialDate.Month == myDate.Month
                    && x.ApplicationConfigId == AppConfigId)
                    .Select(x => new AuthDto.SpecialDayRespond
                    {
                        UserID = x.UserId,
                        UserName = _context.User.Where(u => u.IsActive == true && u.Id == x.UserId).Select(x => x.Name).FirstOrDefault(),
                        SpecialDayID = x.Id,
                        SpecialDate = x.SpecialDate,
                        Description = x.Description
                    }).ToListAsync();

                    // Unlike the window and name branches, the special-day list above is built
                    // without Distinct before the birthday entries are added after it.
                    if (userIds != null)
                    {
                        foreach (var id in userIds)
                        {
                            var data = await _context.User.Where(x => x.IsActive == true
                            && x.DateOfBirth.Value.Day == myDate.Day
                            && x.DateOfBirth.Value.Month == myDate.Month
                            && x.Id == id)
                            .Select(x =>
                                new AuthDto.SpecialDayRespond
                                {
                                    UserID = x.Id,
                                    UserName = x.Name,
                                    SpecialDate = x.DateOfBirth,
                                    Description = "Birthday"
                                }).FirstOrDefaultAsync();

                            // Birthdays are added after the special days with the fixed
                            // description "Birthday".
                            myListOfSpecialDay.Add(data);
                        }
                    }

                    //Check date and return Today Booleen
                    bool isToday = false;
                    // The full value is compared here, not just its date part, so the flag is set
                    // only when the filter date is exactly midnight today.
                    if (myDate == DateTime.Today)
                    {
                        isToday = true;
                    }

                    // The single entry is labelled "d-MMM" like the other branches, dropping the
                    // year of the filter date.
                    var _myDates = new AuthDto.Dates
                    {
                        Date = myDate.ToString("d-MMM"),
                        IsToday = isToday,
                        SpecialDays = myListOfSpecialDay
                    };

                    Dates.Add(_myDates);
                    // For a single date, StartDate and EndDate are both that date as supplied.
                    var resonse = new AuthDto.GetSpecialDayRespond
                    {
                        Dates = Dates,
                        StartDate = myDate,
                        EndDate = myDate
                    };
                    return resonse;
                }
            }
            catch(Exception ex)
            {
                // Rethrows the caught exception to the caller unchanged.
                throw ex;
            }
        }
    }
}
