/*
 * Admin and dashboard operations of the auth repository, each working through the shared EF Core
 * context _context, with _Services handling S3 uploads, deletes and token generation. One method
 * edits a seller user's name, roles, profile image and password, and reissues the stored token
 * when the password changes. Two methods read and replace the single seller app version record,
 * and the upload method also pushes the APK to S3. Others count active buyers, either in total or
 * for a day, week, month, year or custom range compared with the period before, check API keys,
 * and create or rename custom roles while refusing duplicate names within an application config.
 * Each write method changes tracked entities and saves at most once.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Auth.API.Models;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;
using RestSharp;
using Auth.API.Dtos;
using System.Net.Http;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.IO;
using Auth.Models;
using Auth.API.Const;
using Auth.API.Helpers;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using Auth.API.Context;
using Microsoft.AspNetCore.Http;
using System.Net.Mail;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System.Net.Mime;
using Microsoft.Extensions.Configuration.UserSecrets;
using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Core;
using QRCoder;
using Microsoft.Extensions.Options;
using AuthDto = Auth.API.Dtos.AuthDto;
using ResponseStatus = Auth.API.Dtos.ResponseStatus;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Applies only the fields the request fills in, to a seller in the given application
        /// config, and commits them with one SaveChangesAsync at the end. Empty strings and null or
        /// zero ids count as "not given".
        /// </summary>
        public async Task<ResponseStatus> UpdateUserByAdmin(AuthDto.UpdateUserByAdminRequest request, int currentLoginId)
        {
            ResponseStatus response = new ResponseStatus();
            // UserToken is included so that a password change can update the existing token row in
            // place. Without the Include the navigation would stay unloaded and a new token would
            // be mapped instead. The user type and config filters mean a buyer id, or a seller
            // from another config, is reported as not found.
            User user = await _context.User.Include(t => t.UserToken).Where(x => x.Id == request.UserId && x.UserTypeId == (int)EnumType.UserType.Seller && x.ApplicationConfigId == request.ApplicationConfigId).FirstOrDefaultAsync();
            // A user that is missing, of another type or in another config gets 401 and nothing is
            // changed.
            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid email or phone no.";
                return response;
            }
            // One timestamp is shared by the name audit fields and the image row, so they match.
            // The password branch reads the clock again.
            DateTime currentDateTime = DateTime.Now;

            if (!string.IsNullOrEmpty(request.Name))
            {
                user.Name = request.Name;
                user.UpdatedDate = currentDateTime;
                user.UpdatedBy = currentLoginId;
            }

            // Role changes do not touch UpdatedDate or UpdatedBy. Only a name change or a password
            // change stamps the user.
            if (request.RoleId != null && request.RoleId != 0)
            {
                user.RoleId = request.RoleId;
            }
            if (request.CustomizeRoleId != null && request.CustomizeRoleId != 0)
            {
                user.CustomizeRoleId = request.CustomizeRoleId;
            }

            if (!string.IsNullOrEmpty(request.ImageContent))
            {
                var userImage = await _context.UserImage.Where(x => x.UserId == user.Id).FirstOrDefaultAsync();

                ImgUrlResponse img = new ImgUrlResponse();
                // The image is uploaded before the row is looked at or created, so the S3 paths
                // are known when the row is filled.
                img = await _Services.UploadToS3(request.ImageContent, request.Extension, AuthConst.AWS_USER_PROFILE, user.Id);
                if (userImage != null)
                {
                    userImage.Url = img.ImgPath;
                    userImage.ThumbnailUrl = img.ThumbnailPath;
                    // MiniUrl gets the thumbnail path as well, so both smaller variants point at
                    // the same object.
                    userImage.MiniUrl = img.ThumbnailPath;
                    userImage.UpdatedDate = currentDateTime;
                    userImage.UpdatedBy = currentLoginId;
                }
                else
                {
                    userImage = new UserImage
                    {
                        Url = img.ImgPath,
                        ThumbnailUrl = img.ThumbnailPath,
                        MiniUrl = img.ThumbnailPath,
                        CreatedDate = currentDateTime,
                        CreatedBy = currentLoginId,
                        UserId = user.Id
                    };
                    _context.UserImage.Add(userImage);
                }
            }

            if (!string.IsNullOrEmpty(request.NewPassword))
            {
                // A fresh hash and salt replace the old pair. The token below is generated only
                // after this, from the user entity as it stands now.
                Seed.CreatePasswordHash(request.NewPassword, out var passwordHash, out var passwordSalt);
                user.UpdatedDate = DateTime.Now;
                user.PasswordHash = passwordHash;
                user.PasswordSalt = passwordSalt;

                //Generate Token
                AuthDto.TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                // An existing token row keeps its identity and only its two token strings change.
                // Otherwise a new UserToken is mapped from the response and attached through the
                // navigation, so the final save inserts it.
                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }
            }

            // Every change made above, including a new UserImage or UserToken, is written in this
            // single save. If nothing was given, the save has nothing to write and the method
            // still returns 200.
            await _context.SaveChangesAsync();
            response.StatusCode = 200;
            response.Message = "Success";

            return response;
        }

        public async Task<AuthDto.GetSellerAppVersionResponse> GetSellerAppVersion()
        {
            // SingleOrDefaultAsync returns null when no "Seller" row exists and throws when there
            // is more than one, so exactly one seller version row is expected.
            var resp = await _context.AppVersion
                                .Where(x => x.AppType == "Seller")
                                .Select(x => new AuthDto.GetSellerAppVersionResponse
                                {
                                    Id = x.Id,
                                    AppType = x.AppType,
                                    Name = x.Name,
                                    CurrentVersion = x.CurrentVersion,
                                    AppUrl = x.AppUrl,
                                    IsForceUpdate = x.IsForceUpdate,
                                    PublishDate = x.PublishDate,
                                    Description = x.Description
                                })
                                .SingleOrDefaultAsync();

            return resp;
        }

        /// <summary>
        /// Replaces the seller APK: removes the old S3 object, updates or creates the single
        /// "Seller" AppVersion row, saves it, and only then uploads the new file.
        /// </summary>
        public async Task<ResponseStatus> UploadSellerApp(AuthDto.UploadSellerAppRequest request)
        {
            // Without a file the old APK and the record are left as they are.
            if (request.File == null || request.File.Length == 0) return new ResponseStatus { StatusCode = 400, Message = "File not found!" };

            AppVersion currentVersion = await _context.AppVersion
                                    .Where(x => x.AppType == "Seller")
                                    .SingleOrDefaultAsync();

            if(currentVersion != null)
            {
                // The stored AppUrl is passed for both arguments of DeleteFromS3.
                await _Services.DeleteFromS3(currentVersion.AppUrl, currentVersion.AppUrl);

                currentVersion.CurrentVersion = request.CurrentVersion;
                // Spaces in the version become underscores, so "2.1 beta" gives a URL ending in
                // "/seller_2.1_beta.apk". The S3 key below is built from the same version string,
                // so the file names agree.
                currentVersion.AppUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_APK_PATH + "/seller_" + request.CurrentVersion.Replace(" ", "_") + ".apk";
                currentVersion.IsForceUpdate = request.IsForceUpdate;
                currentVersion.PublishDate = DateTime.Now;
                currentVersion.Description = request.Description;
            }
            else
            {
                AppVersion newVersion = new AppVersion
                {
                    AppType = "Seller",
                    Name = "All in one seller app",
                    CurrentVersion = request.CurrentVersion,
                    AppUrl = AuthConst.AWS_STATIC_IMG_PATH + AuthConst.AWS_APK_PATH + "/seller_" + request.CurrentVersion.Replace(" ", "_") + ".apk",
                    IsForceUpdate = request.IsForceUpdate,
                    PublishDate = DateTime.Now,
                    Description = request.Description
                };

                _context.AppVersion.Add(newVersion);
            }

            // The database row is committed before the file reaches S3, so from this point it
            // already points at the new URL.
            await _context.SaveChangesAsync();

            var file = request.File;

            if (file != null && file.Length > 0)
            {
                using (var client = new AmazonS3Client(AuthConst.AWS_KEY, AuthConst.AWS_SECRET, RegionEndpoint.APSoutheast1))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        // The upload form file is buffered fully in memory before it is handed to
                        // TransferUtility.
                        await file.CopyToAsync(memoryStream);
                        var uploadRequest = new TransferUtilityUploadRequest
                        {
                            InputStream = memoryStream,
                            Key = AuthConst.AWS_KEY_PATH + "/" + AuthConst.AWS_APK_PATH + "/seller_" + request.CurrentVersion.Replace(" ", "_") + ".apk",
                            BucketName = "sample-media-store",
                            CannedACL = S3CannedACL.PublicRead
                        };

                        var fileTransferUtility = new TransferUtility(client);
                        await fileTransferUtility.UploadAsync(uploadRequest);
                    }
                }

                return new ResponseStatus
                {
                    StatusCode = 200,
                    Message = "Successfully upload"
                };
            }
            else
            {
                return new ResponseStatus
                {
                    StatusCode = 400,
                    Message = "File not found!"
                };
            }
        }

        public async Task<AuthDto.GetBuyerCountResponse> GetBuyerCount(int applicationConfigId,string token)
        {
            try
            {          
                // Counts active buyers of one application config. The token parameter plays no
                // part in the query.
                int count = await _context.User.Where(x => x.ApplicationConfigId == applicationConfigId && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Buyer ).CountAsync();

                AuthDto.GetBuyerCountResponse resp = new AuthDto.GetBuyerCountResponse
                {
                    Count = count
                };

                return resp;

            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Loads every active buyer of the config into memory and then filters by creation date
        /// according to request.Choose. Values 1 to 4 compare the current day, week, month or year
        /// with the one before. Values 5 to 7 report the previous week, month or year alone, 8 uses
        /// the request's own range, and 9 gives the total.
        /// </summary>
        public async Task<AuthDto.GetBuyerDependOnDateResponse> GetBuyerDependOnDate(AuthDto.GetBuyerDependOnDateRequest request, bool isTester)
        {
            AuthDto.GetBuyerDependOnDateResponse resp = new AuthDto.GetBuyerDependOnDateResponse();

            try
            {
                // Unless isTester is true, users whose lower-cased name starts with the fixed test
                // prefix are left out of every count below.
                var users = await _context.User.Where(x => x.ApplicationConfigId == request.AppConfigId && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Buyer && (isTester ? true : !x.Name.ToLower().StartsWith("norberatest"))) .ToListAsync();
                // This total is what is returned when Choose is 0, when there are no users, and
                // for 9 or any value not handled below.
                resp.CustomerCount = users.Count();

                if (request.Choose != 0 && users.Count > 0 )
                {
                    if (request.Choose == 1)
                    {
                        // Yesterday runs from midnight yesterday up to midnight today.
                        DateTime yesterday = DateTime.Today.AddDays(-1).Date;
                        // The upper bound is 23:59:59 yesterday, but the filter compares
                        // CreatedDate.Date, which is midnight yesterday at most, so the whole of
                        // yesterday is counted.
                        DateTime yesterdayEnd = DateTime.Today.Date.AddSeconds(-1);

                        int yestCusCount = users.Where(u => u.CreatedDate >= yesterday && u.CreatedDate.Date <= yesterdayEnd).Count();

                        DateTime startDateTime = DateTime.Today;
                        // One tick before tomorrow's midnight, so today is counted up to its last
                        // instant even though CreatedDate itself is compared.
                        DateTime endDateTime = DateTime.Today.AddDays(1).AddTicks(-1);

                        int todayCusCount = users.Where(u => u.CreatedDate >= startDateTime && u.CreatedDate <= endDateTime).Count();

                        resp.CustomerCount = todayCusCount;
                        resp.FromDate = startDateTime;
                        resp.ToDate = endDateTime;

                        // CalculatePercent always receives the current count first and the
                        // previous count second. Equal counts skip it and report 0 and "Stable".
                        if (todayCusCount > yestCusCount)
                        {
                            resp.Percent = _Services.CalculatePercent(todayCusCount, yestCusCount);
                            resp.PercentStatus = "Up";
                        }
                        else if (todayCusCount < yestCusCount)
                        {
                            resp.Percent = _Services.CalculatePercent(todayCusCount, yestCusCount);
                            resp.PercentStatus = "Down";
                        }
                        else
                        {
                            resp.Percent = 0;
                            resp.PercentStatus = "Stable";
                        }

                    }
                    else if (request.Choose == 2)
                    {
                        DayOfWeek day = DateTime.Now.DayOfWeek;
                        // Days since Monday, kept non-negative by adding 7 before the modulo. For
                        // Sunday (0) this is (7 + 0 - 1) % 7 = 6, so the week starts six days
                        // back. For Wednesday (3) it is 2.
                        int days = (7 + (day - DayOfWeek.Monday)) % 7;
                        DateTime startOfWeek = DateTime.Today.AddDays(-days);
                        // The end is Sunday at midnight, but the filter compares CreatedDate.Date
                        // against it, so the whole of Sunday is counted.
                        DateTime endOfWeek = startOfWeek.AddDays(6);

                        int currentWeekCount = users.Where(u => u.CreatedDate >= startOfWeek && u.CreatedDate.Date <= endOfWeek).Count();

                        DayOfWeek weekStart = DayOfWeek.Monday; // or Sunday, or whenever
                        DateTime startingDate = DateTime.Today;

                        // This walks back to the same Monday as startOfWeek, one day at a time. It
                        // is at most six steps.
                        while (startingDate.DayOfWeek != weekStart)
                            startingDate = startingDate.AddDays(-1);

                        // The previous week runs from the Monday seven days earlier to the end of
                        // the following Sunday.
                        DateTime previousWeekStart = startingDate.AddDays(-7);
                        DateTime previousWeekEnd = startingDate.AddDays(-1);

                        int preWeekCount = users.Where(u => u.CreatedDate >= previousWeekStart && u.CreatedDate.Date <= previousWeekEnd).Count();

                        resp.CustomerCount = currentWeekCount;
                        resp.FromDate = startOfWeek;
                        resp.ToDate = endOfWeek;

                        if (currentWeekCount > preWeekCount)
                        {
                            resp.Percent = _Services.CalculatePercent(currentWeekCount, preWeekCount);
                            resp.PercentStatus = "Up";
                        }
                        else if(currentWeekCount < preWeekCount)
                        {
                            resp.Percent = _Services.CalculatePercent(currentWeekCount, preWeekCount);
                            resp.PercentStatus = "Down";
                        }
                        else
                        {
                            resp.Percent = 0;
                            resp.PercentStatus = "Stable";
                        }

                    }
                    else if (request.Choose == 3)
                    {
                        DateTime now = DateTime.Now;

                        // For a date in February 2024 the current range is 1 February to 29
                        // February, since AddMonths(1).AddDays(-1) lands on the month's last day,
                        // and the previous range below is 1 January to 31 January.
                        DateTime currStartDate = new DateTime(now.Year, now.Month, 1);
                        DateTime currEndDate = currStartDate.AddMonths(1).AddDays(-1);

                        int currentMthCount = users.Where(u => u.CreatedDate >= currStartDate && u.CreatedDate.Date <= currEndDate).Count();

                        DateTime currMonth = new DateTime(now.Year, now.Month, 1);
                        DateTime preStartDate = currMonth.AddMonths(-1);
                        DateTime preEndDate = currMonth.AddDays(-1);

                        int preMthCount = users.Where(u => u.CreatedDate >= preStartDate && u.CreatedDate.Date <= preEndDate).Count();

                        resp.CustomerCount = currentMthCount;
                        resp.FromDate = currStartDate;
                        resp.ToDate = currEndDate;

                        if (currentMthCount > preMthCount)
                        {
                            resp.Percent = _Services.CalculatePercent(currentMthCount, preMthCount);
                            resp.PercentStatus = "Up";
                        }
                        else if(currentMthCount < preMthCount)
                        {
                            resp.Percent = _Services.CalculatePercent(currentMthCount, preMthCount);
                            resp.PercentStatus = "Down";
                        }
                        else
                        {
                            resp.Percent = 0;
                            resp.PercentStatus = "Stable";
                        }
                    }
                    else if (request.Choose == 4)
                    {
                        int year = DateTime.Now.Year;
                        DateTime currStartDate = new DateTime(year, 1, 1);
                        // The year ends on 31 December at midnight, and the Date comparison
                        // extends this to the whole last day.
                        DateTime currEndDate = new DateTime(year, 12, 31);

                        int currentYrCount = users.Where(u => u.CreatedDate >= currStartDate && u.CreatedDate.Date <= currEndDate).Count();

                        // The previous year comes from DateTime.Now.AddYears(-1). Only its Year is
                        // used, so 29 February causes no trouble.
                        DateTime preYear = DateTime.Now.AddYears(-1);
                        DateTime preStartDate = new DateTime(preYear.Year, 1, 1);
                        DateTime preEndDate = new DateTime(preYear.Year, 12, 31);

                        int preYrCount = users.Where(u => u.CreatedDate >= preStartDate && u.CreatedDate.Date <= preEndDate).Count();

                        resp.CustomerCount = currentYrCount;
                        resp.FromDate = currStartDate;
                        resp.ToDate = currEndDate;

                        if (currentYrCount > preYrCount)
                        {
                            resp.Percent = _Services.CalculatePercent(currentYrCount, preYrCount);
                            resp.PercentStatus = "Up";
                        }
                        else if (currentYrCount < preYrCount)
                        {
                            resp.Percent = _Services.CalculatePercent(currentYrCount, preYrCount);
                            resp.PercentStatus = "Down";
                        }
                        else
                        {
                            resp.Percent = 0;
                            resp.PercentStatus = "Stable";
                        }
                    }
                    else if (request.Choose == 5)
                    {
                        DayOfWeek weekStart = DayOfWeek.Monday; // or Sunday, or whenever
                        DateTime startingDate = DateTime.Today;

                        while (startingDate.DayOfWeek != weekStart)
                            startingDate = startingDate.AddDays(-1);

                        // Same Monday search as in the weekly comparison. The range covers the
                        // seven days before this Monday, and the count is returned without a
                        // percentage.
                        DateTime previousWeekStart = startingDate.AddDays(-7);
                        DateTime previousWeekEnd = startingDate.AddDays(-1);

                        int preWeekCount = users.Where(u => u.CreatedDate >= previousWeekStart && u.CreatedDate.Date <= previousWeekEnd).Count();

                        resp.CustomerCount = preWeekCount;
                        resp.FromDate = previousWeekStart;
                        resp.ToDate = previousWeekEnd;
                        resp.Percent = 0;
                        resp.PercentStatus = "";
                    }

                    else if (request.Choose == 6)
                    {
                        DateTime currMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime preStartDate = currMonth.AddMonths(-1);
                        DateTime preEndDate = currMonth.AddDays(-1);

                        int preMthCount = users.Where(u => u.CreatedDate >= preStartDate && u.CreatedDate.Date <= preEndDate).Count();

                        resp.CustomerCount = preMthCount;
                        resp.FromDate = preStartDate;
                        resp.ToDate = preEndDate;
                        resp.Percent = 0;
                        resp.PercentStatus = "";
                    }
                    else if (request.Choose == 7)
                    {
                        DateTime preYear = DateTime.Now.AddYears(-1);
                        DateTime preStartDate = new DateTime(preYear.Year, 1, 1);
                        DateTime preEndDate = new DateTime(preYear.Year, 12, 31);

                        int preYrCount = users.Where(u => u.CreatedDate >= preStartDate && u.CreatedDate.Date <= preEndDate).Count();

                        resp.CustomerCount = preYrCount;
                        resp.FromDate = preStartDate;
                        resp.ToDate = preEndDate;
                        resp.Percent = 0;
                        resp.PercentStatus = "";
                    }

                    else if (request.Choose == 8)
                    {
                        // Unlike the other branches, this one compares the raw CreatedDate with
                        // EndDate, so an EndDate at midnight leaves out records created later that
                        // day. If either date is null, no user matches and .Value then throws,
                        // which the catch below logs.
                        int userCount = users.Where(u => u.CreatedDate >= request.StartDate && u.CreatedDate <= request.EndDate).Count();

                        resp.CustomerCount = userCount;
                        resp.FromDate = request.StartDate.Value;
                        resp.ToDate = request.EndDate.Value;
                        resp.Percent = 0;
                        resp.PercentStatus = "";
                    }
                    else if (request.Choose == 9)
                    {
                        resp.CustomerCount = users.Count();
                    }
                    else
                    {
                        resp.Percent = 0;
                        resp.PercentStatus = "";
                    }

                }

            }
            catch (Exception e)
            {
                // Errors are only logged, and resp is returned holding whatever had been set
                // before the failure.
                log.Error(e.Message);
            }

            return resp;
        }

        public async Task<bool> IsValidAPIKey(string apiKey)
        {
            try
            {
                // Only an active row whose Token equals apiKey exactly counts as valid. Any
                // exception, like no match, yields false.
                var token = await _context.APIKey.Where(x => x.IsActive == true && x.Token == apiKey).FirstOrDefaultAsync();
                if(token != null)
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
                //ignored
            }

            return false;
        }

        public async Task<ResponseStatus> CreateRole(AuthDto.CreateRoleRequest request, int currentLoginId)
        {
            try
            {
                // When IsZawgyi reports true for the current request, the name is converted
                // through Zg2Uni first. The duplicate check and the stored value then use the
                // converted text.
                var isZawgyi = Helpers.Rabbit.IsZawgyi(_httpContextAccessor);

                request.Name = isZawgyi ? Helpers.Rabbit.Zg2Uni(request.Name) : request.Name;

                // The check ignores case and surrounding spaces, skips deleted roles and is scoped
                // to one application config, so " Admin " and "admin" clash within a config but
                // not across configs.
                bool isDuplicate = _context.CustomizeRole.Any(x => x.Name.Trim().ToUpper() == request.Name.Trim().ToUpper()
                                                                             && x.IsDeleted == false && x.ApplicationConfigId == request.ApplicationConfigId);

                if (isDuplicate)
                {
                    return new ResponseStatus
                    {
                        StatusCode = 400,
                        Message = $"{request.Name}, Role Name is already existed."
                    };
                }

                // The name is stored as given, untrimmed, with IsDeleted explicitly false so the
                // duplicate checks see it.
                CustomizeRole objRole = new CustomizeRole();
                objRole.Name = request.Name;
                objRole.ApplicationConfigId = request.ApplicationConfigId;
                objRole.IsDeleted = false;
                objRole.CreatedDate = DateTime.Now;
                objRole.CreatedBy = currentLoginId;

                await _context.AddAsync(objRole);
                await _context.SaveChangesAsync();

                return new ResponseStatus
                {
                    StatusCode = 200,
                    Message = "Success"
                };
            }
            catch (Exception e)
            {
                // Any failure, including one from the save, is logged with its exception and
                // reported as 500 "Fail".
                log.Error(e.Message, e);
                return new ResponseStatus
                {
                    StatusCode = 500,
                    Message = "Fail"
                };
            }
        }

        public async Task<ResponseStatus> UpdateRole(AuthDto.UpdateRoleRequest request, int currentLoginId)
        {
            try
            {
                var isZawgyi = Helpers.Rabbit.IsZawgyi(_httpContextAccessor);

                request.Name = isZawgyi ? Helpers.Rabbit.Zg2Uni(request.Name) : request.Name;

                // Same rule as in CreateRole, except that the role's own Id is excluded, so saving
                // a role under its current name is not a duplicate.
                bool isDuplicate = _context.CustomizeRole.Any(x => x.Name.Trim().ToUpper() == request.Name.Trim().ToUpper()
                                                                         && x.Id != request.Id && x.IsDeleted == false && x.ApplicationConfigId == request.ApplicationConfigId);

                if (isDuplicate)
                {
                    return new ResponseStatus
                    {
                        StatusCode = 400,
                        Message = $"{request.Name}, Role Name is already existed."
                    };
                }

                // The lookup is restricted to non-deleted roles of the same config, so the config
                // id assigned below is always the value it already had.
                CustomizeRole objRole = await _context.CustomizeRole.Where(w => w.Id == request.Id && w.IsDeleted == false && w.ApplicationConfigId == request.ApplicationConfigId).FirstOrDefaultAsync();
                
                // A missing, deleted or other-config role changes nothing, and 200 "Success" is
                // still returned below.
                if(objRole != null)
                {
                    objRole.Name = request.Name;
                    objRole.ApplicationConfigId = request.ApplicationConfigId;
                    objRole.UpdatedDate = DateTime.Now;
                    objRole.UpdatedBy = currentLoginId;

                    await _context.SaveChangesAsync();
                    
                }

                return new ResponseStatus
                {
                    StatusCode = 200,
                    Message = "Success"
                };
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                return new ResponseStatus
                {
                    StatusCode = 500,
                    Message = "Fail"
                };
            }

        }
    }
}
