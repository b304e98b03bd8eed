/*
 * Handles the password-reset request and the later request to resend its verification code, for
 * buyer accounts. ForgotPassword finds the user by phone number or email and refuses unknown
 * accounts and social-login accounts. It then enforces per-user and per-application limits,
 * refreshes the user's tokens, stores a new six-digit code and delivers it by email or SMS.
 * ResendCode repeats the limit checks, code storage and delivery for a user already identified by
 * id. Both read and extend the applicationConfigIdsForOTPAccess collection, which lives outside
 * these methods, and both save their database changes before any message is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Auth.API.Dtos;
using Auth.API.Context;
using Auth.API.Models;
using Auth.API.Interfaces.Repos;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using System.Net.Mail;
using Microsoft.Extensions.Hosting;
using RestSharp;
using Auth.API.Interfaces.Services;
using Newtonsoft.Json.Linq;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Drawing.Imaging;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Auth.API.Const;
using Auth.API.Helpers;
using Auth.API.Dtos.AuthDto;
using Auth.API.Dtos.LoggerService;
using Auth.API.Services;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {

        /// <summary>
        /// Business failures come back as status codes in the response, not as exceptions: 401 for
        /// a malformed email, an unknown account or a Facebook or Apple login, 400 for rate limits,
        /// and 200 with the user's profile on success. Only unexpected exceptions reach the catch
        /// block, which logs and rethrows them.
        /// </summary>
        public async Task<ForgotPasswordResponse> ForgotPassword(ForgotPasswordRequest request)
        {
            try
            {
                // Read once up front so that localized messages can be converted with
                // Rabbit.Uni2Zg at the returns that apply it, when the caller's HTTP context calls
                // for Zawgyi text.
                bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);

                var response = new ForgotPasswordResponse() { StatusCode = 200, Message = "Success" };
                var userResponse = new UserResponse();

                // A value made only of digits is treated as a phone number, and anything else must
                // pass email validation. An empty string also counts as all digits, because All
                // returns true on an empty sequence, so it is looked up as a phone number.
                bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);

                User user;

                bool isEmail = false;

                // Both lookups match only active buyer accounts within the requesting application.
                // Include loads UserToken so that the token refresh further down can update it, or
                // attach a new one, on the same tracked entity.
                if (digitsOnly)
                {
                    //phone number
                    user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == AuthConst.USER_TYPE_BUYER 
                        && x.ApplicationConfigId == request.ApplicationConfigId);
                }
                else
                {
                    //email

                    isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                    if (isEmail)
                    {
                        user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == AuthConst.USER_TYPE_BUYER
                        && x.ApplicationConfigId == request.ApplicationConfigId);
                    }
                    else
                    {
                        // Malformed email input ends here with 401. Only the three
                        // MultilingualConst values set a message, so any other language value
                        // leaves Message at its initial "Success" while the status is 401.
                        response.StatusCode = 401;
                        if (request.Language == (int)MultilingualConst.ENGLISH) // English = 1; Myanmar = 2;  Chinese = 3;
                        {
                            response.Message = "Enter the correct email";
                        }
                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                        }
                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "输入正确的电子邮件";
                        }
                        // The conversion runs after the language branch, so it is applied to
                        // whichever text was chosen, whatever its language.
                        response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                        return response;

                    }
                }

                // A null user here can only mean that no account matched, since the invalid-email
                // case has already returned. isEmail then selects between the email and the phone
                // wording of the 401 message.
                if (user == null)
                {
                    response.StatusCode = 401;
                    if (isEmail)
                    {
                        if (request.Language == (int)MultilingualConst.ENGLISH) // English = 1; Myanmar = 2;  Chinese = 3;
                        {
                            response.Message = "There is currently no account associated with this email \r \n \r \n No account associated with the email you entered.";
                        }
                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "ယခု အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ";
                        }
                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "当前没有与此电子邮件关联的帐户 \r\n \r\n 没有与您输入的电子邮件关联的帐户";
                        }
                    }
                    else
                    {
                        if (request.Language == (int)MultilingualConst.ENGLISH) // English = 1; Myanmar = 2;  Chinese = 3;
                        {
                            response.Message = "There is no account associated with this phone number \r \n \r \n No account associated with the phone number you entered.";
                        }
                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "ယခု ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ \r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ";
                        }
                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "没有与此电话号码关联的帐户 \r\n \r\n 没有与您输入的电话号码相关联的帐户";
                        }
                    }
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
                else
                {

                    // Accounts created through Facebook or Apple sign-in are refused with 401
                    // before any limit is checked or any code is stored, so no verification code
                    // is counted against them.
                    if (user.LoginMethod == "facebook")
                    {
                        response.StatusCode = 401;
                        if (request.Language == (int)MultilingualConst.ENGLISH) // English = 1; Myanmar = 2;  Chinese = 3;
                        {
                            response.Message = "This Phone Number is linked with a Facebook account. Please login with Facebook account.";
                        }
                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "ဤဖုန်းနံပါတ်သည် Facebook အကောင့်နှင့် ချိတ်ဆက်ထားပြီး ဖြစ်သဖြင့် Facebook account ဖြင့် လော့ဂ်အင်၀င်ပေးပါ။";
                        }
                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "此电话号码与 Facebook 帐户相关联。请使用 Facebook 帐户登录。";
                        }
                        return response;
                    }
                    else if (user.LoginMethod == "apple")
                    {
                        response.StatusCode = 401;
                        if (request.Language == (int)MultilingualConst.ENGLISH) // English = 1; Myanmar = 2;  Chinese = 3;
                        {
                            response.Message = "This Phone Number is linked with a Apple ID. Please login with Apple ID.";
                        }
                        else if (request.Language == (int)MultilingualConst.MYANMAR)
                        {
                            response.Message = "ဤဖုန်းနံပါတ်သည် Apple ID ဖြင့်ချိတ်ဆက်ထားပြီး ဖြစ်သဖြင့် Apple ID ဖြင့် လော့ဂ်အင်၀င်ပေးပါ။";
                        }
                        else if (request.Language == (int)MultilingualConst.CHINESE)
                        {
                            response.Message = "此电话号码与 Apple 帐户相关联。请使用 Apple 帐户登录。";
                        }
                        return response;
                    }

                    // Both flags default to false. When the application has no sending setting row
                    // with action type 1, no email or SMS is sent below, even though a code is
                    // still generated and saved.
                    var sendingsms = false;
                    var sendingemail = false;
                    var _sending = _context.SendingSetting.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.SendingActionTypeId == 1).FirstOrDefault();
                    if (_sending != null)
                    {
                        sendingsms = _sending.IsSendSMS;
                        sendingemail = _sending.IsSendEmail;
                    }

                    // Counts the user's non-deleted codes whose creation falls on today's local
                    // date. Codes from earlier days are not counted, so the daily limit starts
                    // over at local midnight.
                    var now = DateTime.Now;
                    var codeTodayCount = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.CreatedDate.Date == now.Date && x.IsDeleted != true).AsNoTracking().Count();
                    // The newest non-deleted code by Id drives the cooldown check, so Id order
                    // stands in for creation order.
                    var lastCode = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.IsDeleted != true).OrderByDescending(x => x.Id).AsNoTracking().FirstOrDefault();
                    // When the application has no active verification configuration, every limit
                    // check below is skipped and the application id is not added to
                    // applicationConfigIdsForOTPAccess.
                    Config_VerificationCode _configVerification = _context.Config_VerificationCode.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.IsActive == true).AsNoTracking().FirstOrDefault();
                    if (_configVerification != null)
                    {
                        // Adding the id here is what later allows an SMS to go out, because the
                        // SMS branch sends only when the id is present. The collection is not
                        // local to this method, so an id added once stays in it for later calls.
                        if (!applicationConfigIdsForOTPAccess.Contains(_configVerification.ApplicationConfigId))
                        {
                            applicationConfigIdsForOTPAccess.Add(_configVerification.ApplicationConfigId);
                        }
                        // Written as a negated less-than, so the request is refused as soon as the
                        // count reaches the limit. Example: with LimitPerDay 5 and five codes
                        // already created today, 5 < 5 is false and the response is 400.
                        if (!(codeTodayCount < _configVerification.LimitPerDay))
                        {
                            response.StatusCode = 400;
                            response.Message = "exceed limit today";
                            return response;
                        }
                        if (lastCode != null)
                        {
                            // Refuses a new code until DuationMinute minutes have passed since the
                            // last one. Example: with DuationMinute 2 and a last code 90 seconds
                            // old, 1.5 < 2 holds and 400 is returned. The message names one minute
                            // whatever value is configured.
                            if ((DateTime.Now - lastCode.CreatedDate).TotalMinutes < _configVerification.DuationMinute)
                            {
                                response.StatusCode = 400;
                                response.Message = "please wait 1 minute";
                                return response;
                            }
                        }
                        // If no ApplicationConfig row exists, appConfig is null and the limit
                        // comparison below throws, which lands in the catch block.
                        ApplicationConfig appConfig = _context.ApplicationConfig.SingleOrDefault(x => x.Id == request.ApplicationConfigId);
                        int tdSmsCount = 0;
                        // The application-wide SMS counter is the DailySMSCount row whose
                        // LatestDateTime falls on today. If no such row exists, nothing has been
                        // counted today and the count starts at 0.
                        DailySMSCount todaySMSCount = _context.DailySMSCount.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.LatestDateTime.Date == now.Date).FirstOrDefault();
                        #region Daily sms limit
                        if (todaySMSCount == null)
                        {
                            tdSmsCount = 0;
                        }
                        else
                        {
                            tdSmsCount = todaySMSCount.Count;
                        }
                        // This application-wide SMS cap is checked before the email or SMS branch
                        // is chosen, so reaching it also stops email resets. Example:
                        // DailySMSLimitCount 100 and a row with Count 100 give 100 < 100 false,
                        // which returns 400 with the application's name and phone in the message.
                        if (!(tdSmsCount < appConfig.DailySMSLimitCount))
                        {
                            #region prev code
                            response.StatusCode = 400;
                            string msg = "The daily limit for SMS is ended.Please contact " + appConfig.Name + "(" + appConfig.PhoneNumber + ").";
                            response.Message = msg;

                            // Selects the active sellers of the same application, who are told
                            // that the limit has run out. When the requesting user's name starts
                            // with AuthConst.NORBERATESTER, compared in lower case, only sellers
                            // whose names start the same way are chosen. Otherwise the condition
                            // is true for every seller.
                            List<int> sellerIdList = (from u in _context.User
                                                      where u.ApplicationConfigId == request.ApplicationConfigId
                                                      && u.IsActive == true
                                                      && u.UserTypeId == (int)EnumType.UserType.Seller //seller type
                                                      && (user.Name.ToLower().StartsWith(AuthConst.NORBERATESTER.ToLower()) ? (u.Name.ToLower().StartsWith(AuthConst.NORBERATESTER.ToLower())) : true)
                                                      select u.Id).ToList();

                            var notiReq = new CreatePushNotificationListRequest()
                            {
                                UserId = user.Id,
                                Description = msg,
                                SellerIdList = sellerIdList,
                                Link = ""
                            };
                            // The notification is awaited before returning, so a failure in it
                            // throws into the catch block and the 400 response is not returned.
                            await _otherAppServices.CreatePushNotificationToSellers(notiReq, request.ApplicationConfigId);
                            return response;
                            #endregion
                        }
                        #endregion
                    }

                    // New access and refresh tokens replace the stored ones, or a new UserToken is
                    // mapped when the user has none. These changes on the tracked user are
                    // committed by the same SaveChangesAsync call that stores the code.
                    TokenResponse _tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                    if (user.UserToken != null)
                    {
                        user.UserToken.AccessToken = _tokenResponse.AccessToken;
                        user.UserToken.RefreshToken = _tokenResponse.RefreshToken;
                    }
                    else
                    {
                        user.UserToken = _mapper.Map<UserToken>(_tokenResponse);
                    }
                    #region Access Code Generate
                    // Users whose lower-cased name starts with AuthConst.NORBERATESTER, as the
                    // constant stands, get a fixed code. All other users get a code from
                    // GetRandonNumberFor6Digit, which both sides of the OTP-list check call.
                    string code = "";
                    if (user.Name.ToLower().StartsWith(AuthConst.NORBERATESTER))
                    {
                        code = "123456";
                    }
                    else
                    {
                        if (applicationConfigIdsForOTPAccess.Contains(request.ApplicationConfigId))
                        {
                            code = _Services.GetRandonNumberFor6Digit();
                        }
                        else
                        {
                            code = _Services.GetRandonNumberFor6Digit();
                        }
                    }
                    #endregion
                    // CreatedDate uses local time, matching the DateTime.Now comparisons in the
                    // daily count and the cooldown, so this row feeds the limits of the next
                    // request.
                    var userVerificationCode = new UserVerificationCode
                    {
                        UserId = user.Id,
                        Code = code,
                        CreatedDate = DateTime.Now,
                        CreatedBy = user.Id
                    };
                    // SentCodeCount is nullable. Null becomes 1 and any other value is raised by
                    // one, so 3 becomes 4.
                    user.SentCodeCount = user.SentCodeCount == null ? 1 : (user.SentCodeCount + 1);
                    _context.UserVerificationCode.Add(userVerificationCode);
                    // Saving before sending means the code, the counter and the tokens are stored
                    // even if delivery fails. A failed send then throws into the catch block, but
                    // the saved code still counts toward the daily limit and the cooldown.
                    await _context.SaveChangesAsync();


                    if (isEmail)
                    {
                        // The ResetPassword template is fetched with SingleOrDefaultAsync, so more
                        // than one matching row throws, and no row leaves emailTemplate null,
                        // which fails at the Body access. The {accessCode}, {username} and {enter}
                        // placeholders are then replaced in turn.
                        var emailTemplate = await _context.EmailTemplate.Where(a => a.ActionName == "ResetPassword").SingleOrDefaultAsync();
                        emailTemplate.Body = emailTemplate.Body.Replace("{accessCode}", code);
                        emailTemplate.Body = emailTemplate.Body.Replace("{username}", user.Name);
                        emailTemplate.Body = emailTemplate.Body.Replace("{enter}", "\r\n");
                        // Email goes out only when the sending setting allows it. The response is
                        // still 200 with the user attached either way.
                        if (sendingemail)
                        {
                            await _Services.SendEmailForReset(code, user.Email, emailTemplate.Subject, emailTemplate.Body);
                        }

                        // The response carries the account's profile with PhoneNo blanked, so the
                        // email path returns no phone number.
                        userResponse.Id = user.Id;
                        userResponse.FacebookId = user.FacebookId;
                        userResponse.Email = user.Email;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        userResponse.PhoneNo = "";
                    }
                    else
                    {
                        // Builds the SMS text from the ResetPassword message template by filling
                        // in the application's name, the code and the application's contact phone.
                        var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "ResetPassword").SingleOrDefault();
                        ApplicationConfig appConfig = _context.ApplicationConfig.Where(x => x.Id == request.ApplicationConfigId).FirstOrDefault();
                        var msg = smsTemplate.Message.Replace("{ProjectName}", appConfig.Name);
                        msg = msg.Replace("{accessCode}", code);
                        msg = msg.Replace("{clientphone}", appConfig.PhoneNumber);

                        // An SMS is sent only when the sending setting enables SMS and the
                        // application id is in applicationConfigIdsForOTPAccess. The id gets there
                        // in the verification-config block above, during this call or an earlier
                        // one.
                        if (applicationConfigIdsForOTPAccess.Contains(request.ApplicationConfigId))
                        {
                            if (sendingsms)
                            {
                                await _Services.SendSMSMessage(user.PhoneNo, msg, user.Id, request.ApplicationConfigId);
                            }
                        }

                        userResponse.Id = user.Id;
                        userResponse.FacebookId = user.FacebookId;
                        userResponse.PhoneNo = user.PhoneNo;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        userResponse.Email = "";
                    }



                    // Only this path attaches the user; every earlier return leaves User unset.
                    response.User = userResponse;
                    response.StatusCode = 200;
                    return response;
                }
            }
            catch (Exception e)
            {
                // The failure is logged twice: once through LogMsg, and once to the log service
                // with the serialized request, status 500 and a timestamp in 12-hour clock format.
                LogMsg.Error("ForgetPassword", e);
                string jsonReq = JsonConvert.SerializeObject(request);

                var logReq = new InfoRequest()
                {
                    Description = "Error occurred processing forget password at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1",
                    MethodName = "ForgetPassword",
                    Status = "fail",
                    ActionName = "ForgotPassword",
                    StatusCode = 500.ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = ""
                };
                _logService.Error(logReq, e);

                // Rethrowing passes the exception to the caller, so this path returns no response
                // object.
                throw e;
            }
        }

        /// <summary>
        /// Sends a fresh code to the user given by request.UserId, and EmailOrPhoneNo must match
        /// that user's stored phone or email. The method has no try/catch, so exceptions go
        /// straight to the caller, and it neither refreshes tokens nor checks the login method.
        /// </summary>
        public async Task<ResendCodeResponse> ResendCode(ResendCodeRequest request)
        {
            var response = new ResendCodeResponse() { StatusCode = 200, Message = "Success" };
            var userResponse = new UserResponse();

            // Decides which stored field the lookup compares against: an all-digit value is
            // matched to PhoneNo and anything else to Email. The user must also belong to the
            // application and be a buyer.
            bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);

            //get user
            var user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.Id == request.UserId && x.ApplicationConfigId == request.ApplicationConfigId
                && x.UserTypeId == AuthConst.USER_TYPE_BUYER && (digitsOnly ? x.PhoneNo == request.EmailOrPhoneNo : x.Email == request.EmailOrPhoneNo));
            // A mismatch in any of id, application, user type or contact value gives the same 401
            // text.
            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid User Id";
                return response;
            }

            // The limit checks mirror ForgotPassword: today's code count, then the cooldown since
            // the newest code, then the application-wide SMS cap with its seller notification. All
            // of them are skipped when no active verification config exists.
            var now = DateTime.Now;
            var codeTodayCount = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.CreatedDate.Date == now.Date && x.IsDeleted != true).AsNoTracking().Count();
            var lastCode = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.IsDeleted != true).OrderByDescending(x => x.Id).AsNoTracking().FirstOrDefault();
            Config_VerificationCode _configVerification = _context.Config_VerificationCode.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.IsActive == true).AsNoTracking().FirstOrDefault();
            if (_configVerification != null)
            {
                if (!applicationConfigIdsForOTPAccess.Contains(_configVerification.ApplicationConfigId))
                {
                    applicationConfigIdsForOTPAccess.Add(_configVerification.ApplicationConfigId);
                }
                if (!(codeTodayCount < _configVerification.LimitPerDay))
                {
                    response.StatusCode = 400;
                    response.Message = "exceed limit today";
                    return response;
                }
                if (lastCode != null)
                {
                    if ((DateTime.Now - lastCode.CreatedDate).TotalMinutes < _configVerification.DuationMinute)
                    {
                        response.StatusCode = 400;
                        response.Message = "please wait 1 minute";
                        return response;
                    }
                }
                ApplicationConfig appConfig = _context.ApplicationConfig.SingleOrDefault(x => x.Id == request.ApplicationConfigId);
                int tdSmsCount = 0;
                DailySMSCount todaySMSCount = _context.DailySMSCount.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.LatestDateTime.Date == now.Date).FirstOrDefault();
                #region Daily sms limit
                if (todaySMSCount == null)
                {
                    tdSmsCount = 0;
                }
                else
                {
                    tdSmsCount = todaySMSCount.Count;
                }
                if (!(tdSmsCount < appConfig.DailySMSLimitCount))
                {
                    #region prev code
                    response.StatusCode = 400;
                    string msg = "The daily limit for SMS is ended.Please contact " + appConfig.Name + "(" + appConfig.PhoneNumber + ").";
                    response.Message = msg;

                    List<int> sellerIdList = (from u in _context.User
                                              where u.ApplicationConfigId == request.ApplicationConfigId
                                              && u.IsActive == true
                                              && u.UserTypeId == (int)EnumType.UserType.Seller //seller type
                                              && (user.Name.ToLower().StartsWith(AuthConst.NORBERATESTER.ToLower()) ? (u.Name.ToLower().StartsWith(AuthConst.NORBERATESTER.ToLower())) : true)
                                              select u.Id).ToList();

                    var notiReq = new CreatePushNotificationListRequest()
                    {
                        UserId = user.Id,
                        Description = msg,
                        SellerIdList = sellerIdList,
                        Link = ""
                    };
                    await _otherAppServices.CreatePushNotificationToSellers(notiReq, request.ApplicationConfigId);
                    return response;
                    #endregion
                }
                #endregion
            }

            // isEmail comes from ValidateEmail alone here, so any value it rejects, including an
            // all-digit phone number, takes the SMS branch.
            bool isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);

            #region Access Code Generate
            string code = "";
            // Same code rule as the reset flow: a fixed code for names starting with
            // AuthConst.NORBERATESTER, and a random six-digit code for everyone else.
            if (user.Name.ToLower().StartsWith(AuthConst.NORBERATESTER))
            {
                code = "123456";
            }
            else
            {
                if (applicationConfigIdsForOTPAccess.Contains(request.ApplicationConfigId))
                {
                    code = _Services.GetRandonNumberFor6Digit();
                }
                else
                {
                    code = _Services.GetRandonNumberFor6Digit();
                }
            }

            #endregion
            var userVerificationCode = new UserVerificationCode
            {
                UserId = user.Id,
                Code = code,
                CreatedDate = DateTime.Now,
                CreatedBy = user.Id
            };
            // The counter increment and the new code row are saved before delivery, so they count
            // toward the next request's limits even if sending fails.
            user.SentCodeCount = user.SentCodeCount == null ? 1 : (user.SentCodeCount + 1);
            _context.UserVerificationCode.Add(userVerificationCode);
            await _context.SaveChangesAsync();


            // The email is sent without consulting any sending setting and uses the ResendCode
            // template. It goes to the address given in the request, which the lookup has already
            // matched to the stored email.
            if (isEmail)
            {
                var emailTemplate = await _context.EmailTemplate.Where(a => a.ActionName == "ResendCode").SingleOrDefaultAsync();
                emailTemplate.Body = emailTemplate.Body.Replace("{accessCode}", code);
                emailTemplate.Body = emailTemplate.Body.Replace("{username}", user.Name);
                emailTemplate.Body = emailTemplate.Body.Replace("{enter}", "\r\n");
                await _Services.SendEmailForReset(code, request.EmailOrPhoneNo, emailTemplate.Subject, emailTemplate.Body);

                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.Email = request.EmailOrPhoneNo;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = user.CityId;
                userResponse.TownshipId = user.TownshipId;
                userResponse.Address = user.Address;
                userResponse.PhoneNo = "";
            }
            else
            {
                // The SMS text reuses the ResetPassword message template. It is sent to the number
                // from the request whenever the application id is registered for OTP access,
                // without consulting any sending setting.
                var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "ResetPassword").SingleOrDefault();
                ApplicationConfig appConfig = _context.ApplicationConfig.Where(x => x.Id == request.ApplicationConfigId).FirstOrDefault();
                var msg = smsTemplate.Message.Replace("{ProjectName}", appConfig.Name);
                msg = msg.Replace("{accessCode}", code);
                msg = msg.Replace("{clientphone}", appConfig.PhoneNumber);
                if (applicationConfigIdsForOTPAccess.Contains(request.ApplicationConfigId))
                {
                    await _Services.SendSMSMessage(request.EmailOrPhoneNo, msg, user.Id, request.ApplicationConfigId);
                }

                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.PhoneNo = request.EmailOrPhoneNo;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = user.CityId;
                userResponse.TownshipId = user.TownshipId;
                userResponse.Address = user.Address;
                userResponse.Email = "";
            }

            // StatusCode already held 200 from construction. Every earlier return leaves User
            // unset, so only this path attaches the profile.
            response.StatusCode = 200;

            response.User = userResponse;
            return response;
        }
    }
}
