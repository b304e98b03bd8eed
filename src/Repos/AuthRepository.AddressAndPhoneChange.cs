/*
 * Runs the user-facing account flows on this part of AuthRepository: finishing registration with a
 * one-time code, adding or changing a user's address, starting a phone or email change, and saving
 * a language choice. One-time codes are UserVerificationCode rows. The sending methods add a row
 * and deliver the code by email or SMS, and the verifying methods accept only the newest row for
 * the user, within about five minutes. A successful verify also issues a new token through
 * _Services.GenerateToken and stores it on the user's UserToken. Failures come back as response
 * objects with an HTTP-like StatusCode instead of exceptions. Every method shares the EF Core
 * _context, so each SaveChangesAsync commits all changes tracked before it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Auth.API.Helpers;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Completes registration. It checks the latest code, rotates the user's token, marks the
        /// user active and, for phone users, records the phone as verified. The status and message
        /// are returned in the response, so callers must inspect StatusCode.
        /// </summary>
        public async Task<VerifyCodeResponse> RegisterVerify(VerifyCodeRequest request)
        {
            // The flag decides whether fixed Myanmar messages are converted with Rabbit.Uni2Zg
            // before they are returned; English and Chinese text goes through the same call.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            VerifyCodeResponse response = new VerifyCodeResponse();
            UserResponse userResponse = new UserResponse();
            // The lookup is scoped by both id and ApplicationConfigId, so a valid id sent with
            // another application config gets the 401 below. UserToken is included so the token
            // can be updated in place rather than duplicated.
            User user = await _context.User
                .Include(t => t.UserToken)
                .FirstOrDefaultAsync(x => x.Id == request.UserId && x.ApplicationConfigId == request.ApplicationConfigId);
            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid UserId.";

                return response;
            }

            // Only the highest-Id code for the user is compared, so an older code is rejected once
            // a newer one has been sent, even if it has not expired.
            var userVerificationCode = await _context.UserVerificationCode.Where(a => a.UserId == request.UserId).OrderByDescending(x => x.Id).FirstOrDefaultAsync();
            if (userVerificationCode == null || userVerificationCode.Code != request.Code)
            {
                response.StatusCode = 401;
                response.Message = "ထည့်သွင်းသည့် OTP မှာ မှားယွင်းနေပါသည်။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }
            else
            {
                // The cast truncates toward zero, so the effective limit is just under six
                // minutes. A code created 5 min 59 s ago gives 5.98, which becomes 5 and is
                // accepted. At 6 min 30 s the value is 6.5, which becomes 6 and is rejected.
                int totalMins = (int)DateTime.Now.Subtract(userVerificationCode.CreatedDate).TotalMinutes;
                if (totalMins > 5)
                {
                    response.StatusCode = 401;
                    // A Language value matching none of the three constants leaves Message with no
                    // text from these branches.
                    if (request.Language == (int)MultilingualConst.ENGLISH) {
                        response.Message = "OTP code has expired. Please try again.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR) {
                        response.Message = "OTP code သက်တမ်းကုန်သွားပါပြီ။ နောက်တစ်ကြိမ် ကြိုးစားပါ။";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE) {
                        response.Message = "OTP 代码已过期。请再试一次。";
                    }
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }

            }

            // The token is generated before anything is saved. It is written to the existing
            // UserToken row when there is one, or mapped into a new one, so the user has at most
            // one token record through this path.
            var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
            if (user.UserToken != null)
            {
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
            }
            else
                user.UserToken = _mapper.Map<Models.UserToken>(tokenResponse);

            // Users without a phone number are treated as email users: the response carries the
            // email and a blank phone. Otherwise it carries the phone and a blank email.
            if (string.IsNullOrEmpty(user.PhoneNo))
            {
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

                // A verified UserPhoneVerify row is added for phone users only. It is saved in the
                // same SaveChangesAsync as the token and activation.
                var userPhoneVerify = new UserPhoneVerify
                {
                    UserId = user.Id,
                    IsVerified = true,
                    PhoneNo = user.PhoneNo,
                    CreatedBy = user.Id,
                    CreatedDate = DateTime.Now

                };
                _context.UserPhoneVerify.Add(userPhoneVerify);
            }

            // Activation, token and phone-verify changes are all pending at this point and are
            // committed together by the save below.
            user.IsActive = true;
            try
            {
                await _context.SaveChangesAsync();

                // The token is placed in the response only after the save succeeds. The
                // member-level setup that follows runs after the commit, so if it throws, the
                // catch returns 500 while the user is already active and holds the new token.
                response.Token = tokenResponse;

                //Set config level for new member
                ResponseStatus newMember = await _memberPointServices.SetConfigLevelToNewMember(user.Id, user.UserToken.AccessToken, request.ApplicationConfigId);

                response.StatusCode = 200;
                response.User = userResponse;
                return response;
            }
            catch (Exception ex)
            {
                // The raw exception message is returned to the caller as Message.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Writes the address fields directly with no code check. It looks the user up by the
        /// userId argument, and uses the token only when the township check calls out to
        /// _deliServices.
        /// </summary>
        public async Task<ResponseStatus> AddAndChangeUserAddress(AddAndChangeUserAddressRequest request, int userId, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            ResponseStatus response = new ResponseStatus { StatusCode = 200, Message = "Success" };

            User user = await _context.User
                .Where(x => x.Id == userId && x.ApplicationConfigId == request.ApplicationConfigId)
                .FirstOrDefaultAsync();

            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid email or phone no.";
                return response;
            }
            // The match defaults to true, so for every other city the township is accepted without
            // any check.
            bool iscitymatchtownship = true;
            // Only for CityId 260 or 104 is the city/township pair checked remotely through
            // _deliServices.IsCityMatchTownship, which is given the caller's token.
            if (request.CityId == 260 || request.CityId == 104)
            {
                iscitymatchtownship = await _deliServices.IsCityMatchTownship(request.CityId, request.TownId, token);
            }

            if (!iscitymatchtownship)
            {
                response.StatusCode = 400;
                response.Message = "City and Township are not match.";
                return response;
            }

            // Address, city, label and landmark are always overwritten, even with null values from
            // the request.
            user.UpdatedDate = DateTime.Now;
            user.Address = request.Address;
            user.CityId = request.CityId;
            user.LabelName = request.LabelName;
            user.LandMark = request.LandMark;
            // A TownId of zero or below keeps the stored township. For example, TownId 0 with
            // CityId 5 changes the city but leaves the old TownshipId.
            if (request.TownId > 0)
            {
                user.TownshipId = request.TownId;
            }
            // Saving an address also reactivates an inactive user.
            if (!user.IsActive)
                user.IsActive = true;

            try
            {
                await _context.SaveChangesAsync();
                response.StatusCode = 200;
                response.Message = "လိပ်စာအသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }
            catch (Exception ex)
            {
                // A failed save reports the exception text with status 500; the success message
                // above is never reached.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Unlike AddAndChangeUserAddress, this version finds the user by request.UserId rather
        /// than the userId argument, and it skips the township check. The token parameter is not
        /// used.
        /// </summary>
        public async Task<ResponseStatus> AddAndChangeUserCustomAddress(AddAndChangeUserAddressRequest request, int userId, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            ResponseStatus response = new ResponseStatus { StatusCode = 200, Message = "Success" };

            User user = await _context.User
                .Where(x => x.Id == request.UserId && x.ApplicationConfigId == request.ApplicationConfigId)
                .FirstOrDefaultAsync();

            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid email or phone no.";
                return response;
            }

            user.UpdatedDate = DateTime.Now;
            user.Address = request.Address;
            user.CityId = request.CityId;
            user.LabelName = request.LabelName;
            user.LandMark = request.LandMark;
            // The township is copied unconditionally, so TownId 0 is stored as 0 here rather than
            // being ignored.
            user.TownshipId = request.TownId;
           
            if (!user.IsActive)
                user.IsActive = true;

            try
            {
                await _context.SaveChangesAsync();
                response.StatusCode = 200;
                response.Message = "လိပ်စာအသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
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
        /// First step of an address change. It issues a code and sends it, but leaves the stored
        /// address untouched. The response echoes the requested city, township and address.
        /// ChangeUserAddressVerify later applies the address carried in its own request.
        /// </summary>
        public async Task<ChangeUserAddressResponse> ChangeUserAddress(AddAndChangeUserAddressRequest request, int userId)
        {
            ChangeUserAddressResponse response = new ChangeUserAddressResponse();
            UserResponse userResponse = new UserResponse();

            User user = await _context.User
                .Where(x => x.Id == request.UserId && x.ApplicationConfigId == request.ApplicationConfigId)
                .FirstOrDefaultAsync();

            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid email or phone no.";
                return response;
            }

            // Each call creates a fresh code row. Because verification reads only the newest row,
            // any code sent earlier stops working.
            string code = _Services.GetRandonNumberFor6Digit();
            UserVerificationCode userVerificationCode = new UserVerificationCode
            {
                UserId = user.Id,
                Code = code,
                CreatedDate = DateTime.Now,
                CreatedBy = user.Id
            };

            // SentCodeCount counts sends and starts at 1 when it is null. For example, null
            // becomes 1 and 3 becomes 4.
            user.SentCodeCount = user.SentCodeCount == null ? 1 : user.SentCodeCount + 1;
            _context.UserVerificationCode.Add(userVerificationCode);
            // The code and counter are committed before the message goes out, so a failed send
            // still leaves a valid code stored.
            await _context.SaveChangesAsync();
            // Email is used when LoginMethod is exactly "email" or when there is no phone number;
            // every other user gets an SMS.
            if (user.LoginMethod == "email" || string.IsNullOrEmpty(user.PhoneNo))
            {
                // SingleOrDefaultAsync requires at most one template with this ActionName, and the
                // code assumes one exists before reading Body.
                var emailTemplate = await _context.EmailTemplate.Where(a => a.ActionName == "ChangeAddress").SingleOrDefaultAsync();
                emailTemplate.Body = emailTemplate.Body.Replace("{accessCode}", code);
                emailTemplate.Body = emailTemplate.Body.Replace("{username}", user.Name);
                // The {enter} placeholder becomes a CRLF line break. The replacements change the
                // tracked template entity in memory, and the only SaveChangesAsync in this method
                // runs before them.
                emailTemplate.Body = emailTemplate.Body.Replace("{enter}", "\r\n");
                // The result of the send is not checked, so the response is 200 whether or not the
                // email went out.
                var emailResult = await _Services.SendEmailForReset(code, user.Email, emailTemplate.Subject, emailTemplate.Body);
                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.Email = user.Email;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = request.CityId;
                userResponse.TownshipId = request.TownId;
                userResponse.Address = request.Address;
                userResponse.PhoneNo = "";
            }
            else
            {
                // The SMS text fills {ProjectName} and {clientphone} from the ApplicationConfig
                // row and {accessCode} with the new code. The text is sent to the user's current
                // phone number.
                var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "ChangeAddress").SingleOrDefault();
                ApplicationConfig appConfig = _context.ApplicationConfig.Where(x => x.Id == request.ApplicationConfigId).FirstOrDefault();
                await _Services.SendSMSMessage(user.PhoneNo, smsTemplate.Message.Replace("{ProjectName}", appConfig.Name).Replace("{accessCode}", code).Replace("{clientphone}", appConfig.PhoneNumber), user.Id, request.ApplicationConfigId);
                userResponse.Id = user.Id;
                userResponse.FacebookId = user.FacebookId;
                userResponse.PhoneNo = user.PhoneNo;
                userResponse.Name = user.Name;
                userResponse.Gender = user.Gender;
                userResponse.DateOfBirth = user.DateOfBirth;
                userResponse.CityId = request.CityId;
                userResponse.TownshipId = request.TownId;
                userResponse.Address = request.Address;
                userResponse.Email = "";
            }


            // A success here only means the code was issued, not that the address changed.
            response.StatusCode = 200;
            response.User = userResponse;

            return response;
        }

        /// <summary>
        /// Second step of an address change. It checks the newest code as RegisterVerify does,
        /// rotates the token, then writes the city, township and address from this request, not
        /// from the earlier ChangeUserAddress request.
        /// </summary>
        public async Task<ChangeUserAddressResponse> ChangeUserAddressVerify(ChangeUserAddressVerifyRequest request, int userId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            ChangeUserAddressResponse response = new ChangeUserAddressResponse();
            UserResponse userResponse = new UserResponse();
            User user = await _context.User
                .Include(t => t.UserToken)
                .FirstOrDefaultAsync(x => x.Id == request.UserId && x.ApplicationConfigId == request.ApplicationConfigId);

            // The same newest-row rule applies, so a code from any other flow, such as
            // registration, is also accepted here if it is the latest one.
            var userVerificationCode = await _context.UserVerificationCode.Where(a => a.UserId == request.UserId).OrderByDescending(x => x.Id).FirstOrDefaultAsync();
            if (userVerificationCode == null || userVerificationCode.Code != request.Code)
            {
                response.StatusCode = 401;
                response.Message = "ထည့်သွင်းသည့် OTP မှာ မှားယွင်းနေပါသည်။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }
            else
            {
                // The same truncated-minutes rule applies, so codes up to 5 min 59 s old pass. The
                // expiry message here is always the Myanmar text, whatever the request language.
                int totalMins = (int)DateTime.Now.Subtract(userVerificationCode.CreatedDate).TotalMinutes;
                if (totalMins > 5)
                {
                    response.StatusCode = 401;
                    response.Message = "OTP code သက်တမ်းကုန်သွားပါပြီ။ နောက်တစ်ကြိမ် ကြိုးစားပါ။";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }

            // The new token is attached to the user before the save, so it is committed in the
            // same SaveChangesAsync as the address.
            var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
            if (user.UserToken != null)
            {
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
            }
            else
                user.UserToken = _mapper.Map<Models.UserToken>(tokenResponse);

            // The response is built from the request values before the save. Null phone and email
            // are sent back as empty strings.
            userResponse.Id = user.Id;
            userResponse.FacebookId = user.FacebookId;
            userResponse.Name = user.Name;
            userResponse.Gender = user.Gender;
            userResponse.DateOfBirth = user.DateOfBirth;
            userResponse.CityId = request.CityId;
            userResponse.TownshipId = request.TownshipId;
            userResponse.Address = request.Address;
            userResponse.PhoneNo = user.PhoneNo == null ? "" : user.PhoneNo;
            userResponse.Email = user.Email == null ? "" : user.Email;

            try
            {
                // The address fields are assigned inside the try, and all pending changes, token
                // included, are committed by the save that follows.
                user.CityId = request.CityId;
                user.TownshipId = request.TownshipId;
                user.Address = request.Address;

                await _context.SaveChangesAsync();
                response.Message = "လိပ်စာအသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                response.StatusCode = 200;
                response.Token = tokenResponse;
                response.User = userResponse;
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
        /// Starts a change of contact details for an active user. A digits-only value is treated as
        /// a new phone number, which is checked, stored unverified and sent a code. Anything else
        /// is treated as an email address, which is only validated, checked for uniqueness and
        /// echoed back.
        /// </summary>
        public async Task<ChangePhoneNumberResponse> ChangePhoneNumber(ChangePhoneNumberRequest request, int userId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            ChangePhoneNumberResponse response = new ChangePhoneNumberResponse();
            UserResponse userResponse = new UserResponse();
            // Only active users in the given application config qualify. Inactive users get the
            // same 401 as unknown ids.
            User user = await _context.User
                .Include(t => t.UserToken)
                .FirstOrDefaultAsync(x => x.Id == request.UserId && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);
            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid UserId.";
                return response;
            }

            bool isEmail = false;
            // char.IsDigit accepts any Unicode decimal digit, and All returns true for an empty
            // string, so an empty value takes the phone path. A value like "+95 9..." contains
            // non-digits and goes to the email branch.
            var digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
            if (digitsOnly)
            {
                //PhnOnly
                string operatorName = _Services.CheckOperators(request.EmailOrPhoneNo);
                // "Unknown" from _Services.CheckOperators is the only operator result that is
                // rejected.
                if (operatorName == "Unknown")
                {
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH) {
                        response.Message = "Enter the right phone number";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR) {
                        response.Message = "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE) {
                        response.Message = "输入正确的电话号码";
                    }                       
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }

                // The duplicate check covers active users of the same application config. It does
                // not exclude the caller, so re-entering one's own current number is also refused.
                var userDetail = await _context.User
                    .Where(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId)
                    .FirstOrDefaultAsync();
                if (userDetail != null)
                {
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH) {
                        response.Message = "This phone number already have an account. Please enter new number.";
                    } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                        response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အခြားအကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ အခြားဖုန်းနံပါတ် ထည့်ပါ။" +
                        "\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ အခြားဖုန်းနံပါတ် ထည့်ပါ";
                    } else if (request.Language == (int)MultilingualConst.CHINESE) {
                        response.Message = "此电话号码已有帐户。请输入新号码";
                    }
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;

                }

                // The code, the counter and the pending phone row are built here and committed
                // together by the save below, before the SMS is sent.
                string code = _Services.GetRandonNumberFor6Digit();
                UserVerificationCode userVerificationCode = new UserVerificationCode
                {
                    UserId = user.Id,
                    Code = code,
                    CreatedDate = DateTime.Now,
                    CreatedBy = user.Id
                };

                user.SentCodeCount = user.SentCodeCount == null ? 1 : user.SentCodeCount + 1;
                _context.UserVerificationCode.Add(userVerificationCode);
                // The new number waits unverified; verifychangedphonenumber takes the code for it alone.
                _context.UserPhoneVerify.Add(new UserPhoneVerify { UserId = user.Id, PhoneNo = request.EmailOrPhoneNo, IsVerified = false, CreatedBy = user.Id, CreatedDate = DateTime.Now });
                await _context.SaveChangesAsync();
                // This uses the "ChangeNumber" template, and the SMS goes to the new number, not
                // the one stored on the user.
                var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "ChangeNumber").SingleOrDefault();
                ApplicationConfig appConfig = _context.ApplicationConfig.Where(x => x.Id == request.ApplicationConfigId).FirstOrDefault();
                await _Services.SendSMSMessage(request.EmailOrPhoneNo, smsTemplate.Message.Replace("{ProjectName}", appConfig.Name).Replace("{accessCode}", code).Replace("{clientphone}", appConfig.PhoneNumber), user.Id, request.ApplicationConfigId);

                // The response shows the requested number, while the user's stored PhoneNo is not
                // changed by this method.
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
            else
            {
                // Email input is checked only for format and uniqueness. No code is created and
                // nothing is saved on this path.
                isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                if (isEmail)
                {
                    var userDetail = await _context.User
                        .Where(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId)
                        .FirstOrDefaultAsync();
                    // Any active user of the same application config who already has this email
                    // blocks the change.
                    if (userDetail != null)
                    {
                        response.StatusCode = 401;
                        if (request.Language == (int)MultilingualConst.ENGLISH) {
                            response.Message = "This Email already has an account. Please enter new Email.";
                        } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                            response.Message = "ယခု အီးမေးလ်ဖြင့် အခြားအကောင့်ဖွင့်ထားပြီးပါပြီ။ " +
                                "\r\n \r\n ကျေးဇူးပြု၍ အခြားအီးမေးလ် ထည့်ပါ";
                        } else if (request.Language == (int)MultilingualConst.CHINESE) {
                            response.Message = "此电子邮件已有帐户。请输入新的电子邮件。";
                        }
                        response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                        return response;
                    }

                    // The response echoes the requested email with a blank phone, while the stored
                    // Email is left as it was.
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
                    // Input that is neither all digits nor a valid email ends here with 401.
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH) {
                        response.Message = "Please enter the correct Email.";
                    } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                        response.Message = "မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                    } else if (request.Language == (int)MultilingualConst.CHINESE) {
                        response.Message = "请输入正确的电子邮件。";
                    }
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }

            // Both successful branches reach this point; only the phone branch has stored
            // anything.
            response.StatusCode = 200;
            response.User = userResponse;

            return response;

        }

        /// <summary>
        /// Saves the requested Language on an active user. The lookup is not filtered by
        /// application config, unlike the other methods here.
        /// </summary>
        public async Task<ResponseStatus> ChangeLanguage(ChangeLanguageRequest request)
        {
            ResponseStatus response = new ResponseStatus { StatusCode = 200, Message = "Successfully Updated." };
            User user = await _context.User
                .Include(t => t.UserToken)
                .FirstOrDefaultAsync(x => x.Id == request.UserId && x.IsActive == true);
            // Missing or inactive users get 400. Otherwise the default success response is
            // returned after the save.
            if (user != null)
            {
                user.Language = request.Language;
                await _context.SaveChangesAsync();
            }
            else
            {
                response.StatusCode = 400;
                response.Message = "Invalid User";
                return response;
            }

            return response;
        }
    }
}
