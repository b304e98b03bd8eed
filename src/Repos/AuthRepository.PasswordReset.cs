/*
 * Handles three credential flows: confirming an OTP code to activate a user, setting a new
 * password for an account found by email or phone number, and changing a password after checking
 * the old one. Each method loads the user through _context together with its UserToken. Rejected
 * input gets status 401, mostly with a message chosen by request.Language and converted by
 * Rabbit.Uni2Zg when Rabbit.IsZawgyi reports it for the current request. On success each method
 * issues tokens through _Services.GenerateToken. Those tokens overwrite the existing UserToken or
 * are mapped into a new one, and the response carries either the email or the phone number of the
 * user, with the other field set to empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Repos;
using Auth.API.Context;
using Auth.API.Models;
using Microsoft.EntityFrameworkCore;
using Auth.API.Const;
using Auth.API.Helpers;
using Microsoft.AspNetCore.Http;
using AutoMapper;
using Auth.API.Interfaces.Services;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Check incoming OTP code with the code in db
        /// If User enter correct OTP code, change the status of User's IsActive,
        /// then return UserResponse and ApiResponse model
        /// </summary>
        /// <param name="request">VerifyCodeRequest</param>
        /// <returns>Async Response of VerifyCodeResponse</returns>
        public async Task<VerifyCodeResponse> VerifyCode(VerifyCodeRequest request)
        {
            // Read once per call so that every localized message below can be converted to Zawgyi
            // for the current request. When isZawgyi is false, the Unicode text is returned
            // unchanged.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var response = new VerifyCodeResponse();
            UserResponse userResponse = new UserResponse();
            // The user must match both the id and the ApplicationConfigId, so the same id under
            // another application config counts as invalid. UserToken is loaded so the token row
            // can be updated in place further down.
            var user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.Id == request.UserId && x.ApplicationConfigId == request.ApplicationConfigId);

            // Response for invalid userid
            if (user == null)
            {
                response.StatusCode = 401;
                // Unlike the other failures in this file, this message is English only and ignores
                // request.Language and Zawgyi.
                response.Message = "Invalid UserId.";
                return response;
            }

            // Only the most recent code for the user counts, chosen by the highest Id, so an older
            // code is refused even if it matches. This lookup filters by UserId alone, not by
            // ApplicationConfigId.
            var userVerificationCode = await _context.UserVerificationCode
                .Where(a => a.UserId == request.UserId)
                .OrderByDescending(x => x.Id)
                .FirstOrDefaultAsync();

            // Response for wrong OTP code
            if (userVerificationCode == null || userVerificationCode.Code != request.Code)
            {
                // A missing code and a wrong code get the same reply, and the comparison is an
                // exact string match. If request.Language matches none of the three constants,
                // Message is still unset when it reaches the Zawgyi step.
                response.StatusCode = 401;
                if (request.Language == (int)MultilingualConst.ENGLISH)
                {
                    response.Message = "The input OTP is invalid.";
                }
                else if (request.Language == (int)MultilingualConst.MYANMAR)
                {
                    response.Message = "ထည့်သွင်းသည့် OTP မှာ မှားယွင်းနေပါသည်။";
                }
                else if (request.Language == (int)MultilingualConst.CHINESE)
                {
                    response.Message = "输入的一次性密码无效。";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // The tokens are handed out only here, once the code is right.
            var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
            // The token row is updated in place when it exists, so the user keeps a single
            // UserToken. Otherwise AutoMapper builds a new one from the token response. Neither
            // change is written until a later SaveChangesAsync.
            if (user.UserToken != null)
            {
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
            }
            else
            {
                user.UserToken = _mapper.Map<UserToken>(tokenResponse);
            }

            // The five-minute expiry applies only to application configs listed in
            // applicationConfigIdsForOTPAccess. For any other config, a correct code is accepted
            // however old it is.
            if (applicationConfigIdsForOTPAccess.Contains(request.ApplicationConfigId))
            {
                // Whole minutes since the code was created, measured on the local clock and
                // truncated by the int cast. For example, a code created 5 min 59 s ago gives 5
                // and is accepted, while one created 6 min 2 s ago gives 6 and is rejected.
                var totalMins = (int)DateTime.Now.Subtract(userVerificationCode.CreatedDate).TotalMinutes;
                // Response for expired OTP
                if (totalMins > 5){
                    // This return comes before any SaveChangesAsync, so the user is not activated
                    // in this call.
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "OTP code has expired. Please try again.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "OTP code သက်တမ်းကုန်သွားပါပြီ။ နောက်တစ်ကြိမ် ကြိုးစားပါ။";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "OTP 代码已过期。请再试一次。";
                    }
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }

                // This save writes the activation together with the token changes made above.
                user.IsActive = true;
                await _context.SaveChangesAsync();   

                user.IsActive = true;
                await _context.SaveChangesAsync();

                // Create new response for success response
                if (string.IsNullOrEmpty(user.PhoneNo))
                {
                    // A user with no phone number gets a response that carries the email and an
                    // empty PhoneNo.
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
                    // A user with a phone number gets it back with an empty Email, even if an
                    // email is also stored.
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


                response.StatusCode = 200;
                // The caller receives the same token pair that was just saved into UserToken.
                response.Token = tokenResponse;
                response.User = userResponse;
                response.Message = "Success";
                return response;

            }
            else {
            // Activates and saves as the expiry-checked branch does, but the code's age is never
            // checked here.
            user.IsActive = true;
            await _context.SaveChangesAsync();

                // Create new response for success response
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
                }


                response.StatusCode = 200;
                response.Token = tokenResponse;
                response.User = userResponse;
                response.Message = "Success";
                return response;
            }


        }

        /// <summary>
        /// Sets a new password, without asking for the old one, for the account named by
        /// request.EmailOrPhoneNo. UserId identifies the caller, and the caller's user type decides
        /// the PasswordReset flag on the target account.
        /// </summary>
        public async Task<PasswordResetResponse> PasswordReset(PasswordResetRequest request, int UserId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var response = new PasswordResetResponse();
            UserResponse userResponse = new UserResponse();

            // Looked up from the UserId argument, not from the request. If no user has that id,
            // the query yields the default value of UserTypeId, and that value is compared with
            // Buyer and Seller further down.
            var callerUserTypeId = await _context.User.Where(x => x.Id == UserId).Select(x => x.UserTypeId).FirstOrDefaultAsync();
            // check whether incoming emailOrPhoneNo is digits or email string
            // then query user data from db and return old user response if user integrity
            bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
            // isEmail stays false on the phone path. It decides which not-found message is used
            // and whether the success response carries the email or the phone number.
            bool isEmail = false;
            User user;
            // All returns true for an empty string, so an empty EmailOrPhoneNo takes this
            // phone-number path. A null value makes All throw before any query runs.
            if (digitsOnly)
            {
                // Query user data by phoneno
              if(request.isBuyerResetFromSeller == false ) { 
                // For an ordinary reset, any active user with this phone number in the same
                // application config matches.
                user = await _context.User
                    .Include(t => t.UserToken)
                    .FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);
                }
                else
                {
                // When isBuyerResetFromSeller is true, the match is also limited to Buyer
                // accounts, so this path cannot select a seller account by its phone number.
                user = await _context.User
                        .Include(t => t.UserToken)
                        .FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Buyer && x.ApplicationConfigId == request.ApplicationConfigId); }
               
            }
            else 
            {
                // Validate incoming email
                isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                // Only strings accepted by _Services.ValidateEmail reach a lookup. Any other
                // non-digit input, such as a phone number written with '+' or spaces, is refused
                // with 401 before the database is queried.
                if (isEmail)
                {
                    // Query user data by email
                    if (request.isBuyerResetFromSeller == false)
                    {
                        // Same active-user and application-config filter as the phone lookup,
                        // matched on Email instead.
                        user = await _context.User
                        .Include(t => t.UserToken)
                        .FirstOrDefaultAsync(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);
                    }
                    else
                    {
                        // Seller-initiated resets by email are also limited to Buyer accounts.
                        user = await _context.User
                            .Include(t => t.UserToken)
                            .FirstOrDefaultAsync(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Buyer && x.ApplicationConfigId == request.ApplicationConfigId);
                    }
                }
                else
                {
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH)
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
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }

            }
            

            // Return api response for incorrect user
            if (user == null)
            {
                // Inactive accounts, and non-buyer accounts in a seller-initiated reset, also end
                // up here because the queries filter them out. The message names email or phone
                // according to isEmail.
                response.StatusCode = 401;
                if (isEmail)
                {
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "There is currently no account associated with this email.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "သင်ထည့်သွင်းထားသော အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ။";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "目前没有与此电子邮件关联的帐户。";
                    }
                }
                else
                {
                    if (request.Language == (int)MultilingualConst.ENGLISH)
                    {
                        response.Message = "There is no account associated with this phone number.";
                    }
                    else if (request.Language == (int)MultilingualConst.MYANMAR)
                    {
                        response.Message = "သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ။";
                    }
                    else if (request.Language == (int)MultilingualConst.CHINESE)
                    {
                        response.Message = "没有与此电话号码关联的帐户。";
                    }
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // Create password hash for incoming password
            Seed.CreatePasswordHash(request.Password, out byte[] passwordHash, out byte[] passwordSalt);
            // Seed.CreatePasswordHash supplies a new hash and salt that replace the stored pair on
            // the tracked entity. Nothing is written until SaveChangesAsync inside the try, so an
            // exception before that save leaves these changes unsaved by this call.
            user.UpdatedDate = DateTime.Now;
            user.PasswordHash = passwordHash;
            user.PasswordSalt = passwordSalt;

            // Generate token for the user
            try
            {
                TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }
                // Decides whether the account is flagged for a password change. A seller resetting
                // a seller clears the flag, and any buyer caller clears it. A seller resetting a
                // non-seller sets it, so a seller caller resetting a buyer gives PasswordReset =
                // true. Any other caller type leaves the flag as it was.
                if (callerUserTypeId == (int)EnumType.UserType.Seller && user.UserTypeId == (int)EnumType.UserType.Seller)
                {
                    user.PasswordReset = false;
                }
                else if (callerUserTypeId == (int)EnumType.UserType.Buyer)
                {
                    user.PasswordReset = false;
                }
                else if (callerUserTypeId == (int)EnumType.UserType.Seller)
                {
                    user.PasswordReset = true;
                }
                await _context.SaveChangesAsync();

            
                // Update new user response
                if (isEmail)
                {
                    // The response shape follows the identifier used for the reset rather than the
                    // stored fields, so an email reset returns the email with an empty PhoneNo.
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
                    // A phone reset returns the phone number with an empty Email.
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
                // StatusCode is not assigned on this success path. Only Message, Token and User
                // are filled.
                if (request.Language == (int)MultilingualConst.ENGLISH)
                {
                    response.Message = "The password has been successfully reset.";
                }
                else if (request.Language == (int)MultilingualConst.MYANMAR)
                {
                    response.Message = "လျှို့ဝှက်နံပါတ်အသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                }
                else if (request.Language == (int)MultilingualConst.CHINESE)
                {
                    response.Message = "密码已成功更改。";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                response.Token = tokenResponse;
                response.User = userResponse;
                return response;
            }
            catch (Exception ex)
            {
                // Any exception from token generation, mapping or the save is turned into a 500
                // carrying the raw exception message instead of being rethrown.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }


        }

        /// <summary>
        /// Replaces the password of an active user after verifying the old one, then issues new
        /// tokens. The user is looked up by request.UserId within request.ApplicationConfigId.
        /// </summary>
        public async Task<PasswordResetResponse> ChangePassword(ChangePasswordRequest request, int userId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var response = new PasswordResetResponse();
            UserResponse userResponse = new UserResponse();

            // Query first user with incoming password reset request
            var user = await _context.User
                .Include(t => t.UserToken)
                .FirstOrDefaultAsync(x => x.Id == request.UserId && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);

            // Response for invalid userid
            if (user == null)
            {
                response.StatusCode = 401;
                // English-only message, as in VerifyCode, so a missing or inactive user gets the
                // same reply.
                response.Message = "Invalid UserId.";
                return response;
            }

            // Validate old password
            if (!_Services.VerifyPasswordHash(request.OldPassword, user.PasswordHash, user.PasswordSalt))
            {
                // _Services.VerifyPasswordHash checks the old password against the stored hash and
                // salt. On a mismatch nothing on the user is changed.
                response.StatusCode = 401;
                if (request.Language == (int)MultilingualConst.ENGLISH)
                {
                    response.Message = "Your old password is incorrect. Please check and re-enter.";
                }
                else if (request.Language == (int)MultilingualConst.MYANMAR)
                {
                    response.Message = "သင့်၏ လျှို့ဝှက်နံပါတ်အဟောင်း မှားယွင်းနေပါသည်။ ကျေးဇူးပြု၍ စစ်ဆေးပြီး ထည့်ပေးပါ။";
                }
                else if (request.Language == (int)MultilingualConst.CHINESE)
                {
                    response.Message = "您的旧密码不正确。请检查并重新输入。";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // Create password hash for new password
            Seed.CreatePasswordHash(request.NewPassword, out byte[] passwordHash, out byte[] passwordSalt);
            // The new hash and salt replace the old pair on the tracked entity and are written
            // only by the save inside the try.
            user.UpdatedDate = DateTime.Now;
            user.PasswordHash = passwordHash;
            user.PasswordSalt = passwordSalt;

            // Generate token for the user
            try
            {
                TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }
                // A normal password change always clears PasswordReset, including a flag set by a
                // seller-initiated PasswordReset.
                user.PasswordReset = false;
                await _context.SaveChangesAsync();
                // Update new user response
                if (string.IsNullOrEmpty(user.PhoneNo))
                {
                    // Unlike PasswordReset, the response shape here depends on whether the stored
                    // PhoneNo is empty. A user without a phone number gets their email back.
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
                }
                if (request.Language == (int)MultilingualConst.ENGLISH)
                {
                    response.Message = "The password has been successfully changed";
                }
                else if (request.Language == (int)MultilingualConst.MYANMAR)
                {
                    response.Message = "လျှို့ဝှက်နံပါတ်အသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
                }
                else if (request.Language == (int)MultilingualConst.CHINESE)
                {
                    response.Message = "密码已成功更改";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                // The returned tokens are the ones just persisted to UserToken.
                response.Token = tokenResponse;
                response.User = userResponse;
                return response;
            }
            catch (Exception ex)
            {
                // Failures after the old-password check are reported as 500 with the exception
                // message, as in PasswordReset.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }
    }
}
