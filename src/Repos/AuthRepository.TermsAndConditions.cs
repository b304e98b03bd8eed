/*
 * Handles a seller password-reset request, create/read/update/delete of per-application
 * terms-and-conditions rows, and admin creation of seller accounts, all through the shared
 * _context, _Services, _mapper and _httpContextAccessor of AuthRepository. The reset and
 * admin-create paths decide from the email-or-phone input whether it is a phone number (all
 * digits) or an email (validated by _Services), and return an error response for anything else.
 * Localized text goes through Rabbit whenever Rabbit.IsZawgyi flags the current request: outgoing
 * messages and terms text with Uni2Zg, incoming terms text with Zg2Uni. The reset and admin-create
 * paths both save a new six-digit UserVerificationCode and increment SentCodeCount on the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Auth.Models;
using Newtonsoft.Json;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Looks up an active seller by phone or email, applies the application's daily code limit
        /// and cooldown, refreshes the user's tokens, stores a new six-digit code and delivers it
        /// by email or SMS. Each early exit returns the prefilled response with a changed status;
        /// only the full path fills User, AppConfigId and ApplicaitonName.
        /// </summary>
        public async Task<ForgotPasswordResponse> ForgotPasswordSeller(string emailorphone)
        {
            User user = null;
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // Starts as 200 "Success"; each failure branch overwrites StatusCode and Message on
            // this same object and returns it.
            ForgotPasswordResponse response = new ForgotPasswordResponse() { StatusCode = StatusCodes.Status200OK, Message = "Success" };

            UserResponse userResponse = new UserResponse();

            bool digitsOnly = emailorphone.All(char.IsDigit);
            bool isEmail = false;
            if (digitsOnly)
            {
                // UserToken is included so the token refresh below can update the existing row
                // instead of mapping a new one.
                user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo == emailorphone && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Seller);
            }
            else
            {
                isEmail = _Services.ValidateEmail(emailorphone);
                if (isEmail)
                {
                    user = await _context.User.Include(t => t.UserToken).FirstOrDefaultAsync(x => x.Email == emailorphone && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Seller);
                }
                else
                {
                    // Input that is neither all digits nor a valid email is rejected with 401 and
                    // a localized message before any user lookup.
                    response.StatusCode = StatusCodes.Status401Unauthorized;
                    response.Message = "မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }
            // No matching active seller: the message refers to email or phone depending on which
            // lookup ran, and is returned with 401.
            if (user == null)
            {
                response.StatusCode = StatusCodes.Status401Unauthorized;
                if (isEmail)
                {
                    response.Message = "ယခု အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                }
                else
                {
                    response.Message = "ယခု ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ \r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                }
                return response;
            }

            // Counts the user's non-deleted codes whose CreatedDate falls on today's local date,
            // so the daily limit starts over at local midnight.
            int codeTodayCount = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.CreatedDate.Date == DateTime.Now.Date && x.IsDeleted != true).AsNoTracking().Count();
            // The highest Id is taken as the most recent code; the cooldown check below relies on
            // Id order matching creation order.
            var lastCode = _context.UserVerificationCode.Where(x => x.UserId == user.Id && x.IsDeleted != true).OrderByDescending(x => x.Id).AsNoTracking().FirstOrDefault();

            // When no active verification config exists for the user's application, the daily
            // limit and the cooldown are both skipped and a code is issued.
            Config_VerificationCode _configVerification = _context.Config_VerificationCode.Where(x => x.ApplicationConfigId == user.ApplicationConfigId && x.IsActive == true).AsNoTracking().FirstOrDefault();

            if (_configVerification != null)
            {
                // Records this application config id in the class's shared
                // applicationConfigIdsForOTPAccess collection, adding it at most once.
                if (!applicationConfigIdsForOTPAccess.Contains(_configVerification.ApplicationConfigId))
                {
                    applicationConfigIdsForOTPAccess.Add(_configVerification.ApplicationConfigId);
                }

                // Stored codes are counted before the new one is added, so with LimitPerDay 5 and
                // five codes already stored today the sixth request gets 400, giving at most five
                // codes a day.
                if (codeTodayCount >= _configVerification.LimitPerDay)
                {
                    response.StatusCode = 400;
                    response.Message = "exceed limit today";
                    return response;
                }

                if (lastCode != null)
                {
                    // Minutes since the last code. With DuationMinute 2 and a code sent 90 seconds
                    // ago, 1.5 < 2 and the request is refused with 400; at 2.0 minutes or more it
                    // passes.
                    double differentMinutes = (DateTime.Now - lastCode.CreatedDate).TotalMinutes;
                    if (differentMinutes < _configVerification.DuationMinute)
                    {
                        response.StatusCode = 400;
                        response.Message = "please wait 1 minute";
                        return response;
                    }
                }
            }

            response.AppConfigId = user.ApplicationConfigId;
            // The name stays null if no ApplicationConfig row has that id.
            response.ApplicaitonName = _context.ApplicationConfig.Where(x => x.Id == user.ApplicationConfigId).Select(x => x.Name).FirstOrDefault();

            // A fresh access and refresh token pair is issued on each reset request; it overwrites
            // the values in the existing UserToken or, when the user has none, is mapped into a
            // new one.
            var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, user.ApplicationConfigId);

            if (user.UserToken != null)
            {
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
            }
            else
            {
                user.UserToken = _mapper.Map<UserToken>(tokenResponse);
            }

            string code = _Services.GetRandonNumberFor6Digit();
            // CreatedBy is the seller's own id here, whereas CreateUserByAdmin records the admin.
            UserVerificationCode userVerificationCode = new UserVerificationCode { UserId = user.Id, Code = code, CreatedDate = DateTime.Now, CreatedBy = user.Id };
            // A null counter starts at 1; otherwise it goes up by one.
            user.SentCodeCount = !user.SentCodeCount.HasValue ? 1 : user.SentCodeCount.Value + 1;
            _context.UserVerificationCode.Add(userVerificationCode);

            // One save persists the tokens, the counter and the new code together before any email
            // or SMS goes out, so a failed send still leaves the code stored and counted toward
            // the daily limit.
            await _context.SaveChangesAsync();

            if (isEmail)
            {
                // SingleOrDefaultAsync throws if more than one template has ActionName
                // "ResetPassword".
                EmailTemplate emailTemplate = await _context.EmailTemplate.Where(a => a.ActionName == "ResetPassword").SingleOrDefaultAsync();

                // The placeholders {accessCode}, {username} and {enter} are replaced in the body;
                // {enter} becomes a CRLF line break.
                emailTemplate.Body = emailTemplate.Body.Replace("{accessCode}", code);
                emailTemplate.Body = emailTemplate.Body.Replace("{username}", user.Name);

                emailTemplate.Body = emailTemplate.Body.Replace("{enter}", "\r\n");

                // The code is passed separately as well as inside the filled body.
                await _Services.SendEmailForReset(code, user.Email, emailTemplate.Subject, emailTemplate.Body);

                // The email path blanks PhoneNo in the response and the SMS path below blanks
                // Email, so only the channel that was used is echoed back.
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
                // The code goes to the seller's phone; verifycode hands out the tokens for it.
                var smsTemplate = _context.MessageTemplate.Where(a => a.ActionName == "ResetPassword").SingleOrDefault();
                // SMS text is built from the MessageTemplate by putting the application's name,
                // the code and the application's phone number in place of {ProjectName},
                // {accessCode} and {clientphone}.
                ApplicationConfig appConfig = _context.ApplicationConfig.Where(x => x.Id == user.ApplicationConfigId).FirstOrDefault();
                string msg = smsTemplate.Message.Replace("{ProjectName}", appConfig.Name).Replace("{accessCode}", code).Replace("{clientphone}", appConfig.PhoneNumber);
                // The user id and application config id are passed along with the number and text.
                await _Services.SendSMSMessage(user.PhoneNo, msg, user.Id, user.ApplicationConfigId);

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

            response.User = userResponse;

            response.StatusCode = 200;
            return response;
        }
        /// <summary>
        /// Returns every terms row of one application, or an empty list when there are none. Title
        /// and Description follow the request's Zawgyi flag, and CreatedDate reports UpdatedDate
        /// whenever it is set, so a row that has been edited shows its last edit time rather than
        /// its creation time.
        /// </summary>
        public async Task<List<GetTermsAndConditionsDetailResponse>> GetTermsAndConditions(int ApplicationConfigId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            return await _context.Terms.Where(x => x.AppConfigId == ApplicationConfigId).Select(x => new GetTermsAndConditionsDetailResponse
            {
                Id = x.Id,
                ApplicationConfigId = x.AppConfigId,
                Title = isZawgyi ? Rabbit.Uni2Zg(x.Title) : x.Title,
                Description = isZawgyi ? Rabbit.Uni2Zg(x.Description) : x.Description,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.UpdatedDate != null ? x.UpdatedDate : x.CreatedDate,
            }).ToListAsync();
        }

        /// <summary>
        /// Fetches one terms row matched by both Id and application; the result is null when the id
        /// does not exist or belongs to another application, so one application cannot read
        /// another's row by id alone.
        /// </summary>
        public async Task<GetTermsAndConditionsDetailResponse> GetTermsAndConditionsDetail(int Id, int ApplicationConfigId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            return await _context.Terms.Where(x => x.AppConfigId == ApplicationConfigId && x.Id == Id).Select(x => new GetTermsAndConditionsDetailResponse
            {
                Id = x.Id,
                ApplicationConfigId = x.AppConfigId,
                Title = isZawgyi ? Rabbit.Uni2Zg(x.Title) : x.Title,
                Description = isZawgyi ? Rabbit.Uni2Zg(x.Description) : x.Description,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.UpdatedDate != null ? x.UpdatedDate : x.CreatedDate,
            }).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Incoming Zawgyi text is converted to Unicode before it is stored, so the read methods
        /// can convert it back per request. The request object itself is modified. The method
        /// reports 200 once the save finishes.
        /// </summary>
        public async Task<ResponseStatus> CreateTermsAndConditions(CreateTermsAndConditionsRequest request, int currentUserLogin)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            request.Title = isZawgyi ? Rabbit.Zg2Uni(request.Title) : request.Title;
            request.Description = isZawgyi ? Rabbit.Zg2Uni(request.Description) : request.Description;
            var data = new Terms
            {
                Title = request.Title,
                Description = request.Description,
                AppConfigId = request.ApplicationConfigid,
                CreatedBy = currentUserLogin,
                CreatedDate = DateTime.Now
            };
            _context.Terms.Add(data);
            await _context.SaveChangesAsync();
            return new ResponseStatus
            {
                StatusCode = 200,
                Message = "Successfully Added."
            };
        }

        public async Task<ResponseStatus> UpdateTermsAndConditions(UpdateTermsAndConditionsRequest request, int currentUserLogin)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            request.Title = isZawgyi ? Rabbit.Zg2Uni(request.Title) : request.Title;
            request.Description = isZawgyi ? Rabbit.Zg2Uni(request.Description) : request.Description;
            // The lookup requires both Id and ApplicationConfigId to match, which keeps updates
            // inside one application.
            var data = await _context.Terms.Where(x => x.Id == request.Id && x.AppConfigId == request.ApplicationConfigId).SingleOrDefaultAsync();

            data.Title = request.Title;
            data.Description = request.Description;
            data.UpdatedBy = currentUserLogin;
            // This UpdatedDate is what the read methods then report as CreatedDate.
            data.UpdatedDate = DateTime.Now;

            await _context.SaveChangesAsync();
            return new ResponseStatus
            {
                StatusCode = 200,
                Message = "Successfully Updated."
            };
        }

        public async Task<ResponseStatus> DeleteTermsAndConditions(int Id, int ApplicationConfigId)
        {
            // Uses the same Id plus application scoping as the update; the row is removed from the
            // table, not flagged.
            var data = await _context.Terms.Where(x => x.Id == Id && x.AppConfigId == ApplicationConfigId).SingleOrDefaultAsync();

            _context.Terms.Remove(data);

            await _context.SaveChangesAsync();
            return new ResponseStatus
            {
                StatusCode = 200,
                Message = "Successfully Deleted."
            };
        }

        /// <summary>
        /// Creates a new active seller on an admin's behalf: it validates the phone or email,
        /// refuses duplicates, hashes the password, adds the user with tokens, optionally uploads a
        /// profile image, then stores a first verification code. Nothing is sent to the new user
        /// here; the account data comes back in the response.
        /// </summary>
        public async Task<RegistrationResponse> CreateUserByAdmin(CreateUserByAdminRequest request, int currentLoginId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            RegistrationResponse response = new RegistrationResponse();
            UserResponse userResponse = new UserResponse();
            bool isEmail = false;
            bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
            User user;
            if (digitsOnly)
            {
                // A phone number must map to a known operator through CheckOperators; "Unknown" is
                // rejected with 401 before any lookup.
                string operatorName = _Services.CheckOperators(request.EmailOrPhoneNo);
                if(operatorName == "Unknown")
                {
                    response.StatusCode = StatusCodes.Status401Unauthorized;
                    response.Message = "မှန်ကန်သော ဖုန်းနံပါတ် ထည့်သွင်းပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
                // The phone duplicate check ignores LoginMethod, while the email check below also
                // requires LoginMethod "email", so an active seller with the same email under
                // another login method does not block creation.
                user = await _context.User.Where(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == (int)EnumType.UserType.Seller).FirstOrDefaultAsync();
            }
            else
            {
                isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                if (isEmail)
                {
                    user = await _context.User.Where(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.LoginMethod == "email" && x.UserTypeId == (int)EnumType.UserType.Seller).FirstOrDefaultAsync();
                }
                else
                {
                    response.StatusCode = StatusCodes.Status401Unauthorized;
                    response.Message = "မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }

            // An existing active seller with the same phone or email blocks creation and gets 401
            // with a localized message.
            if (user != null)
            {
                response.StatusCode = StatusCodes.Status401Unauthorized;
                if (isEmail)
                {
                    response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်ဖြင့်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                }
                else
                {
                    response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            byte[] passwordHash, passwordSalt;
            // The hash and salt come back through out parameters; these, not the plain password,
            // are what go onto the new user.
            Seed.CreatePasswordHash(request.Password, out passwordHash, out passwordSalt);

            string lastUniqueId;
            int? roleId = null;
            int? customizeRoleId = null;
            // A 0 in RoldId or CustomizeRoleId means no role and is stored as null.
            if (request.RoldId != 0) roleId = request.RoldId;
            if (request.CustomizeRoleId != 0) customizeRoleId = request.CustomizeRoleId;
            if (isEmail)
            {
                lastUniqueId = null;

                // Email users get LoginMethod "email" and fixed default CityId and TownshipId;
                // IsMemberPointOnly is true only for the Buyer role under application config 45.
                user = new User { Email = request.EmailOrPhoneNo, UserTypeId = (int)EnumType.UserType.Seller, Name = request.Name, CityId = 260, TownshipId = 27, PasswordHash = passwordHash, PasswordSalt = passwordSalt, CreatedDate = DateTime.Now, CreatedBy = currentLoginId, IsActive = true, LoginMethod = "email", UniqueId = lastUniqueId
                    , ApplicationConfigId = request.ApplicationConfigId, RoleId = roleId, CustomizeRoleId = customizeRoleId, IsMemberPointOnly = (request.RoldId == (int)EnumType.UserRole.Buyer && request.ApplicationConfigId == 45) ? true : false };

                // The token is generated before the user is added and saved, so it is built from
                // the unsaved entity.
                var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }

                // Saving here gives user.Id a value, which the image upload and the verification
                // code below both need.
                _context.User.Add(user);
                await _context.SaveChangesAsync();

                // The upload runs only when ImageContent is non-empty, and the thumbnail path
                // fills both ThumbnailUrl and MiniUrl.
                if (!string.IsNullOrEmpty(request.ImageContent))
                {
                    ImgUrlResponse img = new ImgUrlResponse();
                    img = await _Services.UploadToS3(request.ImageContent, request.Extension, AuthConst.AWS_USER_PROFILE, user.Id);
                    UserImage userImage = new UserImage()
                    {
                        Url = img.ImgPath,
                        ThumbnailUrl = img.ThumbnailPath,
                        MiniUrl = img.ThumbnailPath,
                        CreatedDate = DateTime.Now,
                        CreatedBy = currentLoginId,
                        UserId = user.Id
                    };
                    _context.UserImage.Add(userImage);
                    // A separate save, so if the upload throws, the user already exists without an
                    // image.
                    await _context.SaveChangesAsync();
                }
            }
            else
            {
                lastUniqueId = null;

                // Phone users mirror the email branch, with PhoneNo set and LoginMethod "phone".
                user = new User { PhoneNo = request.EmailOrPhoneNo, UserTypeId = (int)EnumType.UserType.Seller, Name = request.Name, CityId = 260, TownshipId = 27, PasswordHash = passwordHash, PasswordSalt = passwordSalt, CreatedDate = DateTime.Now, CreatedBy = currentLoginId, IsActive = true, LoginMethod = "phone", UniqueId = lastUniqueId
                    , ApplicationConfigId = request.ApplicationConfigId, RoleId = roleId, CustomizeRoleId = customizeRoleId, IsMemberPointOnly = (roleId == (int)EnumType.UserRole.Buyer && request.ApplicationConfigId == 45) ? true : false };
                var tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                if (user.UserToken != null)
                {
                    user.UserToken.AccessToken = tokenResponse.AccessToken;
                    user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                }
                else
                {
                    user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                }

                _context.User.Add(user);
                await _context.SaveChangesAsync();

                if (!string.IsNullOrEmpty(request.ImageContent))
                {
                    ImgUrlResponse img = new ImgUrlResponse();
                    img = await _Services.UploadToS3(request.ImageContent, request.Extension, AuthConst.AWS_USER_PROFILE, user.Id);
                    UserImage userImage = new UserImage()
                    {
                        Url = img.ImgPath,
                        ThumbnailUrl = img.ThumbnailPath,
                        MiniUrl = img.ThumbnailPath,
                        CreatedDate = DateTime.Now,
                        CreatedBy = currentLoginId,
                        UserId = user.Id
                    };
                    _context.UserImage.Add(userImage);
                    await _context.SaveChangesAsync();
                }
            }

            // The first code records the admin as CreatedBy, and a null SentCodeCount becomes 1.
            string code = _Services.GetRandonNumberFor6Digit();
            UserVerificationCode userVerificationCode = new UserVerificationCode { UserId = user.Id, Code = code, CreatedDate = DateTime.Now, CreatedBy = currentLoginId };
            user.SentCodeCount = user.SentCodeCount.HasValue ? user.SentCodeCount.Value + 1 : 1;
            _context.UserVerificationCode.Add(userVerificationCode);
            // This save also persists the counter change on the tracked user.
            await _context.SaveChangesAsync();

            if (isEmail)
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
                userResponse.OccupationId = user.OccupationId;
                userResponse.PhoneNo = "";
                userResponse.Password = request.Password;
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
                userResponse.OccupationId = user.OccupationId;
                userResponse.Email = "";
                userResponse.Password = request.Password;
            }

            response.User = userResponse;
            // On success, Message is cleared to an empty string.
            response.Message = "";

            return response;
        }

    }

}
