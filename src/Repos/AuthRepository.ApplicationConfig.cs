/*
 * Reads and writes per-application configuration through the shared EF Core context: application
 * settings and config rows, SMS and email sending settings, social media links, application info
 * and FCM keys, plus login helpers that issue tokens, check seller access and verify external
 * logins. Most lookups are keyed on an application config id. Write methods load a tracked entity,
 * copy request fields onto it and persist with one SaveChangesAsync call; the add-or-change
 * methods insert a new row when none matches and update the found one otherwise. Most write
 * methods report their outcome as a ResponseStatus carrying a numeric status code and a message.
 * ExternalSellerLogin is the one method that logs failures through the log service before
 * rethrowing them.
 */
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Interfaces.Repos;
using Auth.API.Services;
using Auth.API.Dtos.AuthDto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;
using Auth.API.Interfaces.Services;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Auth.API.Helpers;
using Newtonsoft.Json;
using static Auth.API.Const.AuthConst;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Uses request.ApplicationCofigId both as ApplicationSetting's foreign key and as
        /// ApplicationConfig's Id, so the setting row and its owning config are loaded together. If
        /// no setting row exists, it returns 404 and saves nothing; otherwise it updates both rows.
        /// </summary>
        public async Task<ResponseStatus> UpdateApplicationSetting(AuthDto.UpdateApplicationSettingRequest request)
        {
            // SingleOrDefault throws if two setting rows share this config id, so the code expects
            // at most one setting per config.
            var appSetting = _context.ApplicationSetting.Where(x => x.ApplicationCofigId == request.ApplicationCofigId).SingleOrDefault();
            var appConfig = _context.ApplicationConfig.Where(x => x.Id == request.ApplicationCofigId).SingleOrDefault();
            if (appSetting != null)
            {
                appSetting.TotalAmtForFreeDeliFee = request.TotalAmtForFreeDeliFee;
                appSetting.AppVersion = request.AppVersion;
                appSetting.IOSVersion = request.IOSVersion;
                appSetting.AppStoreLink = request.AppStoreLink;
                appSetting.ApkLink = request.ApkLink;
                appSetting.iosLink = request.iosLink;
                appSetting.Delivery = request.Delivery;
                appSetting.Phase2 = request.Phase2;
                appSetting.ColorCatalog = request.ColorCatalog;
                appSetting.CategoryLevel = request.CategoryLevel;
                appSetting.Promotion = request.Promotion;
                appSetting.IsControlSetting = request.IsControlSetting;
                appSetting.IsChargesForExtraWeight = request.IsChargesForExtraWeight;
                appSetting.IsMemberpoint = request.IsMemberpoint;
                appSetting.PointTypeId = request.PointTypeId;
                appSetting.IsShowSoldListCount = request.IsShowSoldListCount;
                appSetting.IsShowWishListCount = request.IsShowWishListCount;
                appSetting.WebsiteUrl = request.WebsiteUrl;
                appSetting.SellerAndroidVersion = request.SellerAndroidVersion;
                // The member point, wish list and sold count flags are copied onto the config row
                // as well, so readers of ApplicationConfig see the same values.
                // GetApplicationConfig, for example, returns IsMemberpoint from that row.
                appConfig.IsMemberpoint = request.IsMemberpoint;
                appConfig.IsWishList = request.IsShowWishListCount;
                appConfig.IsSoldCount = request.IsShowSoldListCount;
                // Phase2 selects the stored project version: true stores (int)ProjectVersion.New
                // and false stores (int)ProjectVersion.Old. GetApplicationConfig returns this
                // integer unchanged.
                appConfig.ProjectVersion = request.Phase2 ? (int)ProjectVersion.New : (int)ProjectVersion.Old;
            }
            else
            {
                return new ResponseStatus
                {
                    StatusCode = 404,
                    Message = "ApplicationSetting not found",
                };
            }
            // A single save writes both tracked entities, the setting and the config, in one call.
            await _context.SaveChangesAsync();

            return new ResponseStatus
            {
                StatusCode = 200,
                Message = "Update Successfully",
            };

        }

        /// <summary>
        /// The link is always the constant path. The version comes from the setting row of the
        /// given config. With an id of 0 it comes from whichever setting row the unordered query
        /// returns first. When no row matches, the version is left at its default value.
        /// </summary>
        public async Task<AuthDto.GetSellerAndroidVersionResponse> GetSellerAndroidVersion(int applicationConfigId)
        {
            var sellerapp = new AuthDto.GetSellerAndroidVersionResponse();
            sellerapp.SellerAndroidLink = Const.AuthConst.SELLER_ANDRIOD_LINK_PATH;
            if (applicationConfigId != 0)
            {
                sellerapp.SellerAndroidVersion = await _context.ApplicationSetting.Where(x => x.ApplicationCofigId == applicationConfigId).Select(x => x.SellerAndroidVersion).FirstOrDefaultAsync();
            }
            else
            {
                sellerapp.SellerAndroidVersion = await _context.ApplicationSetting.Select(x => x.SellerAndroidVersion).FirstOrDefaultAsync();
            }
            return sellerapp;
        }

        /// <summary>
        /// Builds the DTO in the database query, renaming MobileBannerSize and MobileADSize to
        /// BannerSize and ADSize. It returns null when no config has this id.
        /// </summary>
        public async Task<AuthDto.ApplicationConfigResponse> GetApplicationConfig(int applicationConfigId)
        {
            return await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => new AuthDto.ApplicationConfigResponse
            {
                ApplicationCofigId = x.Id,
                Name = x.Name,
                Description = x.Description,
                ApiUrl = x.ApiUrl,
                LogoUrl = x.LogoUrl,
                AccentColor = x.AccentColor,
                PrimaryColor = x.PrimaryColor,
                SecondaryColor = x.SecondaryColor,
                BannerSize = x.MobileBannerSize,
                ADSize = x.MobileADSize,
                WebBannerSize = x.WebBannerSize,
                WebADSize = x.WebADSize,
                IosAppId = x.IosAppId,
                AndroidAppId = x.AndroidAppId,
                IsMemberpoint = x.IsMemberpoint,
                ProjectVersion = x.ProjectVersion,
            }).SingleOrDefaultAsync();
        }

        /// <summary>
        /// Returns every ApplicationConfig entity with all of its columns, unfiltered.
        /// </summary>
        public async Task<List<ApplicationConfig>> GetApplicationConfigList()
        {
            return await _context.ApplicationConfig.ToListAsync();
        }

        /// <summary>
        /// Returns only the id and name of every config, without loading the other columns.
        /// </summary>
        public async Task<List<AuthDto.ApplicationConfigNameResponse>> GetApplicationConfigNameList()
        {
            return await _context.ApplicationConfig.Select(x => new AuthDto.ApplicationConfigNameResponse
            {
                Id = x.Id,
                Name = x.Name
            }).ToListAsync();
        }

        /// <summary>
        /// Overwrites the listed display, contact and limit fields of the config. IsMemberpoint and
        /// ProjectVersion are not touched here; UpdateApplicationSetting is the method that writes
        /// them.
        /// </summary>
        public async Task<ResponseStatus> UpdateApplicationConfig(AuthDto.UpdateApplicationConfigRequest request, int currentUserLogin)
        {
            var appConfig = _context.ApplicationConfig.Where(x => x.Id == request.ApplicationConfigId).SingleOrDefault();
            appConfig.Name = request.Name;
            appConfig.Description = request.Description;
            appConfig.ApiUrl = request.ApiUrl;
            appConfig.LogoUrl = request.LogoUrl;
            appConfig.PrimaryColor = request.PrimaryColor;
            appConfig.SecondaryColor = request.SecondaryColor;
            appConfig.AccentColor = request.AccentColor;
            appConfig.IsSoldCount = request.IsSoldCount;
            appConfig.IsWishList = request.IsWishList;
            appConfig.MobileADSize = request.MobileADSize;
            appConfig.MobileBannerSize = request.MobileBannerSize;
            appConfig.WebADSize = request.WebADSize;
            appConfig.WebBannerSize = request.WebBannerSize;
            appConfig.PhoneNumber = request.PhoneNumber;
            appConfig.DailySMSLimitCount = request.DailySMSLimitCount;
            appConfig.BgUrlForDigitalMemberCard = request.BgUrlForDigitalMemberCard;
            await _context.SaveChangesAsync();
            return new ResponseStatus
            {
                StatusCode = 200,
                Message = "Successfully Updated.",
            };

        }

        /// <summary>
        /// Only action types flagged active are listed. Each returned id is the SendingActionTypeId
        /// that the sending setting methods accept.
        /// </summary>
        public async Task<List<AuthDto.GetSendingActionTypeResponse>> GetSendingActionType()
        {
            return await _context.SendingActionType.Where(x => x.IsActive == true).Select(x => new AuthDto.GetSendingActionTypeResponse
            {
                Id = x.Id,
                ActionName = x.ActionName,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate
            }).ToListAsync();
        }

        /// <summary>
        /// At most one sending setting per (config, action type) pair is allowed. The pair is
        /// looked up first, and a match returns 409 without inserting anything.
        /// </summary>
        public async Task<ResponseStatus> CreateSendingSetting(AuthDto.CreateSendingSettingRequest request, int currentLoginID)
        {
            var existingSetting = _context.SendingSetting.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.SendingActionTypeId == request.SendingActionTypeId).FirstOrDefault();

            if (existingSetting != null)
            {
                return new ResponseStatus
                {
                    StatusCode = 409,
                    Message = "Sending Setting is already set up.Try Againg!!!",
                };
            }

            // A new setting starts active and is stamped with the caller's id and the server's
            // local time.
            var newsendingsetting = new SendingSetting
            {
                ApplicationConfigId = request.ApplicationConfigId,
                SendingActionTypeId = request.SendingActionTypeId,
                IsSendSMS = request.IsSendSMS,
                IsSendEmail = request.IsSendEmail,
                IsActive = true,
                CreatedBy = currentLoginID,
                CreatedDate = DateTime.Now
            };
            _context.SendingSetting.Add(newsendingsetting);

            await _context.SaveChangesAsync();
            return new ResponseStatus
            {
                StatusCode = 200,
                Message = "Sending Setting is Successfully Added.",
            };
        }

        /// <summary>
        /// Finds the setting by its own Id and overwrites its config, action type and both channel
        /// flags with the request values. It also records the updater and the local time.
        /// </summary>
        public async Task<ResponseStatus> UpdateSendingSetting(AuthDto.UpdateSendingSettingRequest request, int currentLoginID)
        {
            var response = new ResponseStatus();
            var sendingsetting = await _context.SendingSetting.Where(x => x.Id == request.Id).FirstOrDefaultAsync();

            if (sendingsetting != null)
            {
                sendingsetting.SendingActionTypeId = request.SendingActionTypeId;
                sendingsetting.ApplicationConfigId = request.ApplicationConfigId;
                sendingsetting.IsSendSMS = request.IsSendSMS;
                sendingsetting.IsSendEmail = request.IsSendEmail;
                sendingsetting.UpdatedBy = currentLoginID;
                sendingsetting.UpdatedDate = DateTime.Now;
                await _context.SaveChangesAsync();
                response.StatusCode = (int)StatusCode.Status200;
                response.Message = "Sendsetting is successfully updated.";
            }
            else
            {
                // A missing id is reported as the 204 value of the StatusCode enum, with no save
                // performed.
                response.StatusCode = (int)StatusCode.Status204;
                response.Message = "Invalid Setting Id";
            }

            return response;
        }



        /// <summary>
        /// Loads the config's FCM key row and passes its seller and buyer token keys and sender ids
        /// to the notification helper, along with a fixed title and body. The user id is passed in
        /// two argument positions. The returned ResponseStatus has no code or message set.
        /// </summary>
        public async Task<ResponseStatus> SendNotification(int UserId, int applicatinConfigId)
        {
            var response = new ResponseStatus();
            var fcmKeys = _context.FCMKey.Where(x => x.ApplicationConfigId == applicatinConfigId).SingleOrDefault();

            Helpers.Notification.SendFCMNotification(UserId, "Member Point", "You received point from seller."
                   , UserId, "",1, 1, false, fcmKeys.Token_Key_Seller, fcmKeys.Sender_Id_Seller, fcmKeys.Token_Key_Buyer, fcmKeys.Sender_Id_Buyer);

            return response;
        }

        /// <summary>
        /// Returns the first FCM key row for the config projected to the DTO, or null when the
        /// config has none.
        /// </summary>
        public async Task<GetFCMKeyResponse> GetFCMKey(int applicationConfigId)
        {
            return await _context.FCMKey.Where(x => x.ApplicationConfigId == applicationConfigId).Select(x => new GetFCMKeyResponse
            {
                Token_Key_Seller = x.Token_Key_Seller,
                Sender_Id_Seller = x.Sender_Id_Seller,
                Token_Key_Buyer =x.Token_Key_Buyer,
                Sender_Id_Buyer=x.Sender_Id_Buyer,
                ApplicationConfigId=x.ApplicationConfigId
            }).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Builds the user part of the login response, then issues a new token pair for the user.
        /// Null PasswordReset becomes false, and null email or phone become an empty string, so
        /// clients never receive null for these three fields.
        /// </summary>
        public async Task<LoginResponse> GetLoginInfo(int userId, string token, int applicationConfigId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            LoginResponse response = new LoginResponse();
            UserResponse userResponse = new UserResponse();
            TokenResponse tokenResponse = new TokenResponse();

            // UserToken is eagerly loaded so the branch below can tell whether the user already
            // has a stored token row.
            var db_user = _context.User.Include(t => t.UserToken).Where(x => x.Id == userId).FirstOrDefault();

            userResponse.Id = db_user.Id;
            userResponse.FacebookId = db_user.FacebookId;
            userResponse.Name = db_user.Name;
            userResponse.Gender = db_user.Gender;
            userResponse.DateOfBirth = db_user.DateOfBirth;
            userResponse.CityId = db_user.CityId;
            userResponse.TownshipId = db_user.TownshipId;
            userResponse.Address = db_user.Address;
            userResponse.RoleId = db_user.RoleId;
            userResponse.PasswordReset = db_user.PasswordReset == null ? false : db_user.PasswordReset;
            userResponse.Email = db_user.Email == null ? "" : db_user.Email;
            userResponse.PhoneNo = db_user.PhoneNo == null ? "" : db_user.PhoneNo;

            // Tokens are signed with the configured secret and scoped to the given application
            // config id.
            tokenResponse = _Services.GenerateToken(db_user, Const.AuthConst.TOKEN_SECRET, applicationConfigId);
            // An existing token row is updated in place, and a missing one is created by mapping
            // the token response. Saving afterwards makes the stored access and refresh tokens
            // match the ones returned, so each login replaces the previous pair.
            if (db_user.UserToken != null)
            {
                db_user.UserToken.AccessToken = tokenResponse.AccessToken;
                db_user.UserToken.RefreshToken = tokenResponse.RefreshToken;
            }
            else
            {
                db_user.UserToken = _mapper.Map<UserToken>(tokenResponse);
            }
            await _context.SaveChangesAsync();

            response.StatusCode = 200;
            response.Token = tokenResponse;
            response.User = userResponse;
            return response;
        }

        /// <summary>
        /// The user must match both the id and the application config id. When no such user exists,
        /// the response is returned with getSellerAppAccess left unset.
        /// </summary>
        public async Task<CheckUserAccessResponse> CheckUserAccess(int userId, int applicationConfigId)
        {
            CheckUserAccessResponse response = new CheckUserAccessResponse();
            var db_user = await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId).SingleOrDefaultAsync();
            if (db_user != null)
            {

                try
                {
                    // A null IsMemberPointOnly is reported as false. For example, a user row with
                    // that column empty gets IsMemberpointOnly = false.
                    response.getSellerAppAccess = new GetSellerAppAccess
                    {
                        IsMemberpointOnly = db_user.IsMemberPointOnly == null ? false : db_user.IsMemberPointOnly,
                    };
                }

                catch (Exception e)
                {
                    throw e;

                }
            }
            return response;
        }

        /// <summary>
        /// Lists the active entries of the Config_SocialMedia catalog. Their ids are the
        /// Config_SocialMediaId values that AddAndChangeSocialMedia accepts.
        /// </summary>
        public async Task<List<GetAllSocialMediaResponse>> GetAllSocialMedia()
        {
            return await _context.Config_SocialMedia.Where(x=>x.IsActive==true).Select(x => new GetAllSocialMediaResponse
            {
                Id = x.Id,
                Name=x.Name,
                ImgUrl=x.ImgUrl
            }).ToListAsync();
        }

        /// <summary>
        /// Upsert keyed on the (config, social media kind) pair. With no match it creates an active
        /// row stamped with the creator; otherwise it changes only ActionUrl and the update stamps.
        /// </summary>
        public async Task<ResponseStatus> AddAndChangeSocialMedia(AddAndChangeSocialMediaRequest request ,int currentLoginID)
        {
            var response = new ResponseStatus { StatusCode = 200, Message = "Success" };
            var social =await _context.SocialMedia.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.Config_SocialMediaId == request.Config_SocialMediaId).FirstOrDefaultAsync();


            if (social ==null)
            {
                var socialmedia = new Auth.API.Models.SocialMedia
                {
                    ApplicationConfigId=request.ApplicationConfigId,
                    Config_SocialMediaId=request.Config_SocialMediaId,
                    ActionUrl=request.ActionUrl,
                    IsActive = true,
                    CreatedBy = currentLoginID,
                    CreatedDate = DateTime.Now,
                };
                // The create path has no try/catch, so a save failure here propagates to the
                // caller instead of becoming a 500 response.
                _context.SocialMedia.Add(socialmedia);
                await _context.SaveChangesAsync();
                return new ResponseStatus { StatusCode = 200, Message = "Successfully Created." };
            }
            else
            {
                social.ActionUrl = request.ActionUrl;
                social.UpdatedBy = currentLoginID;
                social.UpdatedDate = DateTime.Now;
                

                // On the update path a save failure is caught and returned as status 500, with the
                // exception message as the response message.
                try
                {
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    response.Message = "Successfully updated";
                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }

            }
        }

        /// <summary>
        /// Upsert keyed on the config's active ApplicationInfo row. Inactive rows are ignored by
        /// the lookup, so a config with only inactive rows gets a new active row. On update, save
        /// failures return 500 with the exception message, as in AddAndChangeSocialMedia.
        /// </summary>
        public async Task<ResponseStatus> AddAndChangeApplicationInfo(AddAndChangeApplicationInfoRequest request, int currentLoginID)
        {
            var response = new ResponseStatus { StatusCode = 200, Message = "Success" };
            var app_info = await _context.ApplicationInfo.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.IsActive == true).FirstOrDefaultAsync();

            if (app_info == null)
            {
                var appInfo = new Auth.API.Models.ApplicationInfo
                {
                    ApplicationConfigId = request.ApplicationConfigId,
                    Address = request.Address,
                    PhoneNo = request.PhoneNo,
                    AndroidDownLoadLink = request.AndroidDownLoadLink,
                    IOSDownLoadLink = request.IOSDownLoadLink,
                    IsActive = true,
                    CreatedBy = currentLoginID,
                    CreatedDate = DateTime.Now
                };
                _context.ApplicationInfo.Add(appInfo);
                await _context.SaveChangesAsync();
                return new ResponseStatus { StatusCode = 200, Message = "Successfully Created." };
            }
            else
            {
                app_info.Address = request.Address;
                app_info.PhoneNo = request.PhoneNo;
                app_info.AndroidDownLoadLink = request.AndroidDownLoadLink;
                app_info.IOSDownLoadLink = request.IOSDownLoadLink;
                app_info.UpdatedBy = currentLoginID;
                app_info.UpdatedDate = DateTime.Now;
                try
                {
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    response.Message = "Successfully updated";
                    return response;
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.Message = ex.Message;
                    return response;
                }
            }

        }

        /// <summary>
        /// Decides how to read the identifier, finds an active user of the Buyer user type,
        /// verifies the password against the stored hash and salt, and returns profile details.
        /// Unexpected exceptions are logged and rethrown.
        /// </summary>
        public async Task<ExternalSellerLoginResponse> ExternalSellerLogin(SellerLoginRequest request)
        {

            try
            {
                Models.User user;
                var response = new ExternalSellerLoginResponse();
                // An identifier made only of digits, such as 0912345, is treated as a phone
                // number. One with any other character, such as a leading +, goes to the UniqueId
                // lookup. All returns true for an empty string, so an empty identifier takes the
                // phone branch.
                bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
                bool isEmail = false;
                // Both lookups below filter on this user type and on IsActive, so inactive
                // accounts and accounts of other user types are reported as not existing.
                var userTypeId =(int)EnumType.UserType.Buyer;
                if (digitsOnly)
                {

                    user =await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == userTypeId);
                }
                else
                {
                    // Anything with a non-digit must match UniqueId, the login name, exactly.
                    user =await _context.User
                      .Include(t => t.UserToken)
                    .FirstOrDefaultAsync(x => x.UniqueId == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == userTypeId);
                }

                // An unknown account and a wrong password both return 401. Only the message tells
                // the two cases apart, and no profile data is filled in either case.
                if(user == null)
                {
                    response.Message = "account not exist";
                    response.StatusCode = StatusCodes.Status401Unauthorized;                    
                    return response;
                }
                else if(!(_Services.VerifyPasswordHash(request.Password, user.PasswordHash, user.PasswordSalt)))
                {
                    response.Message = "wrong password";
                    response.StatusCode = StatusCodes.Status401Unauthorized;
                    return response;
                }

                // Uses the first image row found for the user. Url is null when the user has no
                // image.
                var userImg = _context.UserImage.Where(x => x.UserId == user.Id).FirstOrDefault();
                response.Id = user.Id;
                response.Name = user.Name;
                response.Email = user.Email;
                response.PhoneNo = user.PhoneNo;
                response.LoginName = user.UniqueId;
                response.Url = userImg?.Url;
                response.ApplicationConfigId = user.ApplicationConfigId;

                return response;
            }
            catch (Exception ex)
            {
                // Only EmailOrPhoneNo is serialized into the log request, so the password from the
                // request is not written to the log. The null-conditional guards against a null
                // request.
                string jsonReq = JsonConvert.SerializeObject(new { EmailOrPhoneNo = request?.EmailOrPhoneNo });
                var logReq = new Dtos.LoggerService.InfoRequest
                {
                    Description = "Error occurred processing ExternalSellerLogin at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "ExternalSellerLogin",
                    Status = "fail",
                    ActionName = nameof(ExternalSellerLogin),
                    StatusCode = ((int)StatusCode.Status500).ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                // The error is logged with the request context and then rethrown, so callers still
                // see the failure.
                _logService.Error(logReq, ex);
                throw ex;
            }
        }
    }
}
