/*
 * Part of the AuthRepository partial class, holding its phone-change, digital member card and
 * application-setting operations, all working through the shared EF Core context.
 * UpdatePhoneNumberInShoppingCart validates a buyer's new number and checks per-user, per-day and
 * per-application SMS limits. It then stores a verification code and a pending phone record, and
 * texts the code only for application configs recorded in the applicationConfigIdsForOTPAccess
 * field, which it also fills. GetUserInfoForDigitalMemberCard builds a card from user info, point
 * expiry and the background stored by CreateAndUpdateDigitalMemberCard, and puts a signed user-id
 * token in its QR code; EncodeStringToUserId turns that token back into a user id.
 */
using Auth.API.Context;
using Auth.API.Const;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.LoggerService;
using Auth.API.Dtos.MembershipDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<ResponseStatus> UpdatePhoneNumberInShoppingCart(UpdatePhoneNumberInShoppingCartRequest request, int currentUserId, int applicatinConfigId)
        {
            // The flag is read once up front so that every localized error below can be converted
            // with Rabbit.Uni2Zg before it is returned.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);

            try
            {
                ChangePhoneNumberResponse response = new ChangePhoneNumberResponse();
                UserResponse userResponse = new UserResponse();

                // Only an active buyer belonging to the given application config qualifies; an
                // inactive user, a seller, or a user of another config all get the same "Account
                // not found." response.
                var user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.Id == currentUserId && x.IsActive == true
                && x.UserTypeId == AuthConst.USER_TYPE_BUYER && x.ApplicationConfigId == applicatinConfigId);

                if (user == null)
                {
                    response.StatusCode = 400;
                    response.Message = "Account not found.";

                    return response;
                }

                // An empty string passes this check, because All is true for an empty sequence, so
                // it reaches the operator lookup; a null PhoneNo makes All throw and the exception
                // is rethrown by the outer catch.
                bool digitsOnly = request.PhoneNo.All(char.IsDigit);
                if (digitsOnly == true)
                {
                    // The operator check runs before any database lookup for the number, so a
                    // number that is all digits but matches no known operator is rejected cheaply.
                    var checkOperator = _Services.CheckOperators(request.PhoneNo);
                    if (checkOperator == "Unknown")
                    {
                        response.StatusCode = 400;

                        // A Language value outside the three known constants leaves Message
                        // untouched by these branches, and only the Zawgyi conversion below is
                        // applied.
                        if (request.Language == (int)MultilingualConst.ENGLISH)
                        {
                            response.Message = "Enter the right phone number";
                        }

                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ";
                        }

                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "输入正确的电话号码";
                        }

                        response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;

                        return response;
                    }

                    // The search covers every active user in the config, including the caller, so
                    // asking to change to the number already on the account is also rejected as
                    // taken.
                    var userDetail = await _context.User.Where(x => x.PhoneNo == request.PhoneNo && x.IsActive == true && x.ApplicationConfigId == applicatinConfigId).FirstOrDefaultAsync();
                    if (userDetail != null)
                    {
                        response.StatusCode = 400;

                        if (request.Language == (int)MultilingualConst.ENGLISH)
                        {
                            response.Message = "This phone number already have an account. Please enter new number.";
                        }

                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အခြားအကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ အခြားဖုန်းနံပါတ် ထည့်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ အခြားဖုန်းနံပါတ် ထည့်ပါ";
                        }

                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "此电话号码已有帐户。请输入新号码";
                        }

                        response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;

                        return response;
                    }

                    #region send sms

                    DateTime today = DateTime.Now;

                    // Counts the caller's non-deleted codes created on today's calendar date; for
                    // example, with LimitPerDay 5 and five codes already sent today, the check
                    // below returns "exceed limit today".
                    int codeTodayCount = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.CreatedDate.Date == today.Date && x.IsDeleted != true
                    ).AsNoTracking().Count();
                    // The newest code is chosen by highest Id, not by date, and is used only for
                    // the cooldown check.
                    var lastCode = _context.UserVerificationCode.Where(x => x.UserId == user.Id
                     && x.IsDeleted != true).OrderByDescending(x => x.Id).AsNoTracking().FirstOrDefault();


                    // When no active verification config exists for this application, every limit
                    // check in this block is skipped and the flow goes straight to code
                    // generation.
                    var _configVerification = _context.Config_VerificationCode.Where(x => x.ApplicationConfigId == applicatinConfigId && x.IsActive == true).AsNoTracking().FirstOrDefault();

                    if (_configVerification != null)
                    {
                        // Records this config id in a shared collection field; the send step
                        // further down depends on that membership to decide whether an SMS
                        // actually goes out.
                        if (!applicationConfigIdsForOTPAccess.Contains(_configVerification.ApplicationConfigId))
                        {
                            applicationConfigIdsForOTPAccess.Add(_configVerification.ApplicationConfigId);
                        }

                        //count today when send verification
                        if (codeTodayCount >= _configVerification.LimitPerDay)
                        {
                            response.StatusCode = 400;
                            response.Message = "exceed limit today";
                            return response;
                        }

                        if (lastCode != null)
                        {
                            // Cooldown in minutes since the last code; for example, with
                            // DuationMinute 1 and a code created 30 seconds ago, 0.5 < 1 so the
                            // request is refused.
                            if ((DateTime.Now - lastCode.CreatedDate).TotalMinutes < _configVerification.DuationMinute)
                            {
                                response.StatusCode = 400;
                                response.Message = "please wait 1 minute";
                                return response;
                            }
                        }

                        ///  check daily sms count
                        var appConfig1 = _context.ApplicationConfig.SingleOrDefault(x => x.Id == user.ApplicationConfigId);
                        int tdSmsCount = 0;
                        // The SMS counter is per application config, not per user, and only a row
                        // whose LatestDateTime falls on today counts; a missing row means zero
                        // sent today.
                        var todaySMSCount = _context.DailySMSCount.Where(x => x.ApplicationConfigId == user.ApplicationConfigId
                        && x.LatestDateTime.Date == today.Date).FirstOrDefault();
                        if (todaySMSCount != null)
                        {
                            tdSmsCount = todaySMSCount.Count;
                        }

                        // Once the application's daily SMS quota is used up, the buyer gets a
                        // contact message and the same text is pushed to the app's sellers, and no
                        // code is created.
                        if (tdSmsCount >= appConfig1.DailySMSLimitCount)
                        {
                            response.StatusCode = 400;

                            string msg = "The daily limit for SMS is ended.Please contact " + appConfig1.Name + "(" + appConfig1.PhoneNumber + ").";
                            response.Message = msg;

                            // Active sellers of the same config are selected; when the buyer's
                            // name starts with the tester prefix, only sellers whose names also
                            // start with it are chosen, otherwise all of them.
                            var sellerIdList = _context.User
                                .Where(x => x.ApplicationConfigId == user.ApplicationConfigId
                                && x.IsActive == true
                                    && x.UserTypeId == (int)EnumType.UserType.Seller &&
                                    (user.Name.ToLower().StartsWith(AuthConst.NORBERATESTER.ToLower()) ? x.Name.ToLower().StartsWith(AuthConst.NORBERATESTER.ToLower()) : true)
                                    )
                                .Select(x => x.Id).ToList();

                            CreatePushNotificationListRequest notiReq = new CreatePushNotificationListRequest()
                            {
                                UserId = user.Id,
                                Description = msg,
                                SellerIdList = sellerIdList,
                                Link = ""
                            };

                            await _otherAppServices.CreatePushNotificationToSellers(notiReq, user.ApplicationConfigId);

                            return response;
                        }
                    }
                    #endregion

                    // Accounts whose name starts with the tester constant get a fixed code instead
                    // of a random one, so they can complete verification without receiving an SMS.
                    string code = _Services.GetRandonNumberFor6Digit();

                    if (user.Name.ToLower().StartsWith(AuthConst.NORBERATESTER))
                    {
                        code = "123456";
                    }
                    else if (!applicationConfigIdsForOTPAccess.Contains(applicatinConfigId))
                    {
                        code = _Services.GetRandonNumberFor6Digit();
                    }

                    UserVerificationCode userVerificationCode = new UserVerificationCode
                    {
                        UserId = user.Id,
                        Code = code,
                        CreatedDate = DateTime.Now,
                        CreatedBy = user.Id,
                    };

                    // A null SentCodeCount becomes 1; any existing value is incremented by one.
                    user.SentCodeCount = user.SentCodeCount.HasValue ? (user.SentCodeCount.Value + 1) : 1;
                    _context.UserVerificationCode.Add(userVerificationCode);
                    // The new number waits unverified; verifychangedphonenumber takes the code for it alone.
                    _context.UserPhoneVerify.Add(new UserPhoneVerify { UserId = user.Id, PhoneNo = request.PhoneNo, IsVerified = false, CreatedBy = user.Id, CreatedDate = DateTime.Now });

                    // The code, the pending phone record and the counter are saved together before
                    // the SMS is sent, so a failure while sending still leaves them stored.
                    await _context.SaveChangesAsync();

                    // The ChangeNumber template has {accessCode}, {ProjectName} and {clientphone}
                    // replaced with the code and with the application config's name and phone
                    // number.
                    var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "ChangeNumber").SingleOrDefault();
                    string message = smsTemplate.Message.Replace("{accessCode}", code);

                    var appConfig = _context.ApplicationConfig.Where(x => x.Id == applicatinConfigId).FirstOrDefault();
                    string msg1 = message.Replace("{ProjectName}", appConfig.Name);
                    msg1 = msg1.Replace("{accessCode}", code);
                    msg1 = msg1.Replace("{clientphone}", appConfig.PhoneNumber);

                    // The SMS is sent only when this config id is in the collection filled above;
                    // without an active verification config the code is saved and the call still
                    // returns 200 without texting.
                    if (applicationConfigIdsForOTPAccess.Contains(applicatinConfigId))
                    {
                        await _Services.SendSMSMessage(request.PhoneNo, msg1, user.Id, applicatinConfigId);
                    }

                    // The returned user carries the requested new number, while the stored user's
                    // PhoneNo is left unchanged by this method.
                    userResponse.Id = user.Id;
                    userResponse.FacebookId = user.FacebookId;
                    userResponse.PhoneNo = request.PhoneNo;
                    userResponse.Name = user.Name;
                    userResponse.Gender = user.Gender;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.CityId = user.CityId;
                    userResponse.TownshipId = user.TownshipId;
                    userResponse.Address = user.Address;
                    userResponse.Email = "";
                }
                else
                {
                    // Input containing any non-digit character gets the same localized "right
                    // phone number" error as an unknown operator.
                    response.StatusCode = 400;

                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "Enter the right phone number";
                    }

                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ";
                    }

                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "输入正确的电话号码";
                    }

                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;

                    return response;
                }

                response.StatusCode = 200;
                response.User = userResponse;
                return response;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Downloads the resource at the URL and returns only the Base64 text of its bytes, with no
        /// data-URL prefix; HTTP errors from GetByteArrayAsync propagate to the caller.
        /// </summary>
        public static async Task<string> GetImageAsBase64Url(String url)
        {
            using (var client = new HttpClient())
            {
                byte[] bytes = await client.GetByteArrayAsync(url);

                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// A config whose background already equals the given path counts as an existing card;
        /// otherwise the config is loaded by id and its background is set, and the caller gets
        /// "Successfully Created.".
        /// </summary>
        public async Task<ResponseStatus> CreateAndUpdateDigitalMemberCard(CreateAndUpdateDigitalMemberCardRequest request,ImageUrlResponse img)
        {
            ResponseStatus response = new ResponseStatus()
            {
                StatusCode = 200,
                Message = "Success"
            };

            string bgDigitalCard=img.ImgPath ;

            // A null result means either the config does not exist or its stored background
            // differs from img.ImgPath; both cases take the creation branch.
            var digitalmembercard = await _context.ApplicationConfig.Where(x=>x.Id == request.AppConfigId && x.BgUrlForDigitalMemberCard  == bgDigitalCard).FirstOrDefaultAsync();

            if(digitalmembercard == null)
            {
                var appConfig = await _context.ApplicationConfig.Where(x => x.Id == request.AppConfigId).FirstOrDefaultAsync();
                appConfig.BgUrlForDigitalMemberCard = bgDigitalCard;

                await _context.SaveChangesAsync();

                return new ResponseStatus()
                {
                    StatusCode = 200,
                    Message = "Successfully Created."
                };
            }
            

            // This branch writes back the same path that matched, and only this save is wrapped so
            // its failure returns a 500 status carrying the exception message.
            digitalmembercard.BgUrlForDigitalMemberCard = bgDigitalCard;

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

        /// <summary>
        /// Projects just the background URL of the config; returns null when no config row has that
        /// id.
        /// </summary>
        public async Task<GetBGImageForMemberCardResponse> GetBGImageForMemberCard(int AppConfigId)
        {
            var bgimg = await _context.ApplicationConfig
                .Where(x => x.Id == AppConfigId)
                .Select(u => new GetBGImageForMemberCardResponse
                {
                    BgImageUrl = u.BgUrlForDigitalMemberCard
                })
                .FirstOrDefaultAsync();
            return bgimg;

        }

        /// <summary>
        /// Combines the user's profile, the point-service expiry date and the config's card
        /// background, and encodes a signed user-id token into the QR code.
        /// </summary>
        public async Task<GetUserInfoForDigitalMemberCardResponse> GetUserInfoForDigitalMemberCard(int userId, string token, int applicatinConfigId)
        {
            GetUserInfoForDigitalMemberCardResponse response = new GetUserInfoForDigitalMemberCardResponse();

            GetUserInfoResponse userInfo = await GetUserInfo(userId, applicatinConfigId, token);
            Userid user = new Userid() { UserId = userId };

            GetMyOwnPointRequest req = new GetMyOwnPointRequest()
            {
                UserId = userId
            };
            // The caller's token is passed on to the member point service along with the config
            // id.
            var myOwnPoint = await _memberPointServices.GetMyOwnPoint(req,token,applicatinConfigId);

            var bgimage = await GetBGImageForMemberCard(applicatinConfigId);

            // The Userid object goes through JSON and back into a dictionary so the token payload
            // keys follow its JSON property names, the same shape EncodeStringToUserId
            // deserializes.
            string json=JsonConvert.SerializeObject(user);

            Dictionary<string, object> payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

            var useridencodestring = Helpers.MemberCardToken.EncodeHS256(payload);
                            
            response.UserId = userId;
            
            response.UserName = userInfo.Name;
            
            // The membership start date shown on the card is the user's account creation date from
            // GetUserInfo.
            response.Member_StartDate = userInfo.CreatedDate;
            
            response.MemberPoint_EndDate = myOwnPoint.ExpiredDate;

            response.BackgroundUrl = bgimage.BgImageUrl;

            response.QRCode = Helpers.QRCodeHelper.GenerateQRCode(useridencodestring);
            
            return response;
        }

        /// <summary>
        /// Reverses the QR token from GetUserInfoForDigitalMemberCard: DecodeHS256 yields the
        /// payload JSON, which is mapped onto the response; a null decode result gives a null
        /// response.
        /// </summary>
        public async Task<EncodeStringToUserIdResponse> EncodeStringToUserId(EncodeStringToUserIdRequest request)
        {
            var useridstring = Helpers.MemberCardToken.DecodeHS256(request.EncodeString);
            if (useridstring == null) return null;
           
            EncodeStringToUserIdResponse res = JsonConvert.DeserializeObject<EncodeStringToUserIdResponse>(useridstring);
            
            
            return res;
        }

        /// <summary>
        /// Creates settings only when the config has none yet; an existing row returns 400 and
        /// nothing is changed.
        /// </summary>
        public async Task<ResponseStatus> CreateApplicationSetting(CreateApplicationSettingRequest request,int currentUserLogin)
        {
            var oldAppSetting=await _context.ApplicationSetting.Where(x => x.ApplicationCofigId == request.ApplicationConfigid).FirstOrDefaultAsync();

            if (oldAppSetting == null)
            {
                ApplicationSetting appSetting = new ApplicationSetting
                {
                    ApplicationCofigId = request.ApplicationConfigid,
                    ApkLink = request.ApkLink,
                    Delivery = request.Delivery,
                    Phase2 = request.Phase2,
                    ColorCatalog = request.ColorCatalog,
                    CategoryLevel = request.CategoryLevel,
                    Promotion = request.Promotion,
                    TotalAmtForFreeDeliFee = request.TotalAmtForFreeDeliFee,
                    AppVersion = request.AppVersion,
                    AppStoreLink = request.AppStoreLink,
                    IOSVersion = request.IOSVersion,
                    iosLink = request.iosLink,
                    IsControlSetting = request.IsControlSetting,
                    IsChargesForExtraWeight = request.IsChargesForExtraWeight,
                    IsMemberpoint = request.IsMemberpoint,
                    PointTypeId = request.PointTypeId,
                    IsShowSoldListCount=request.IsShowSoldListCount,
                    IsShowWishListCount=request.IsShowWishListCount
                };

                _context.ApplicationSetting.Add(appSetting);

                // The member-point, sold-count and wish-list flags are copied onto the
                // ApplicationConfig row as well, and both entities are stored by the single
                // SaveChanges call below.
                var appConfig = _context.ApplicationConfig.SingleOrDefault(x => x.Id == request.ApplicationConfigid);

                appConfig.IsMemberpoint = request.IsMemberpoint;

                appConfig.IsSoldCount = request.IsShowSoldListCount;

                appConfig.IsWishList = request.IsShowWishListCount;

                // Phase2 false maps to the Old project version; any other value maps to New.
                appConfig.ProjectVersion = request.Phase2 == false ? (int)ProjectVersion.Old : (int)ProjectVersion.New;
                
                _context.SaveChanges();

                return new ResponseStatus()
                {
                    StatusCode = 200,
                    Message = "Successfully Added."
                };
            }

            return new ResponseStatus()
            {
                StatusCode = 400,
                Message = "Have already created for ApplicationConfigId."
            };
        }

        public async Task<GetWebsiteUrlResponse> GetWebsiteUrl(int applicationConfigId)
        {
            try
            {
                GetWebsiteUrlResponse resp = new GetWebsiteUrlResponse();

                // SingleOrDefaultAsync returns null when the config has no setting row and throws
                // when it has more than one, which lands in the catch below.
                resp = await _context.ApplicationSetting.Where(appSetting => appSetting.ApplicationCofigId == applicationConfigId)
                    .Select(appSetting => new GetWebsiteUrlResponse()
                    {
                        WebsiteUrl = appSetting.WebsiteUrl,
                        usedAuthUrl = applicationConfigId == 38 ? "https://client-store.example/auth/api/" : ""
                    }).SingleOrDefaultAsync();

                return resp;
            }
            catch (Exception e)
            {
                // The failure is written to the local log and to the log service with the config
                // id as request JSON, then rethrown to the caller.
                LogMsg.Error("GetApplicationSetting", e);

                string jsonReq = JsonConvert.SerializeObject(new
                {
                    applicationConfigId
                });

                var logReq = new InfoRequest()
                {
                    Description = "Error occurred processing GetApplicationSetting at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = ((int)RequestPlatForm.WEBSITE).ToString(),
                    MethodName = "GetApplicationSetting",
                    Status = "fail",
                    ActionName = "GetApplicationSetting",
                    StatusCode = ((int)StatusCode.Status500).ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = "",
                };

                _logService.Error(logReq, e);

                throw e;
            }
        }

        public async Task<List<GetApplicationSettingResponse>> GetApplicationSettingList()
        {
            // Inner join, so setting rows whose config id matches no ApplicationConfig are left
            // out of the list.
            var response = await _context.ApplicationSetting
                .Join(_context.ApplicationConfig,
                appSetting => appSetting.ApplicationCofigId,
                appCon => appCon.Id,
                (appSetting, appCon) => new GetApplicationSettingResponse
                {
                    ApplicationCofigId = appSetting.ApplicationCofigId,
                    ApplicationConfigName = appCon.Name,
                    TotalAmtForFreeDeliFee = appSetting.TotalAmtForFreeDeliFee,
                    AndroidVersion = appSetting.AppVersion,
                    IOSVersion = appSetting.IOSVersion,
                    AppStoreLink = appSetting.AppStoreLink,
                    ApkLink = appSetting.ApkLink,
                    iosLink = appSetting.iosLink,
                    Delivery = appSetting.Delivery,
                    Phase2 = appSetting.Phase2,
                    ColorCatalog = appSetting.ColorCatalog,
                    CategoryLevel = appSetting.CategoryLevel,
                    Promotion = appSetting.Promotion,
                    IsControlSetting = appSetting.IsControlSetting,
                    IsChargesForExtraWeight = appSetting.IsChargesForExtraWeight,
                    IsMemberpoint = appSetting.IsMemberpoint,
                    PointType = appSetting.PointTypeId == 1 ? "Points" : "Coins",
                    IsShowSoldListCount = appSetting.IsShowSoldListCount,
                    IsShowWishListCount = appSetting.IsShowWishListCount,
                    WebsiteUrl = appSetting.WebsiteUrl,
                    SellerAndroidVersion = appSetting.SellerAndroidVersion
                }).ToListAsync();

            return response;
        }
    }
}
