/*
 * Signs users in through a Google or Apple identity and returns a LoginResponse with a fresh token
 * pair and a UserResponse. If no account is linked to the identity yet, it creates a Buyer
 * account. Both methods first look for an active user with the provider id in the request's
 * ApplicationConfigId. If one is found, they reissue tokens for it. If not, they reject an email
 * or phone already held by an active user, or insert a new one. They share AuthRepository's
 * _context, _Services, _mapper and loggers, and a token attached to a tracked user is written by
 * the next SaveChangesAsync.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Auth.API.Context;
using Auth.API.Const;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using AutoMapper;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;


namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Handles a Google sign-in in one of three ways. An active user with this GoogleId in the
        /// same config is logged in and has its image replaced. If the email or phone is already
        /// held by another active user, only a message is returned. Otherwise a new Buyer is
        /// created, given tokens and given an image row. Any exception is logged and rethrown.
        /// </summary>
        public async Task<LoginResponse> GoogleLogin(GoogleLoginRequest request)
        {
            try
            {
                
                // Read once here so each early-return message below can go through Rabbit.Uni2Zg
                // when this is true.
                bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
                LoginResponse response = new LoginResponse();
                DateTime currentDate = DateTime.Now;
                var userResponse = new UserResponse();
                // Include loads the UserToken navigation so the token step can overwrite an
                // existing row instead of adding a second one.
                var user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.GoogleId == request.GoogleId  && x.IsActive == true && x.ApplicationConfigId==request.ApplicationConfigId);
                // Picks which column, Email or PhoneNo, the duplicate check and the new account
                // use; any value ValidateEmail rejects is handled as a phone number.
                bool isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                // Parsed before the branches, so an unparsable value throws into the catch block
                // even for an existing user, whose path never reads dob; a null value gives
                // DateTime.MinValue under Convert.ToDateTime.
                DateTime dob = Convert.ToDateTime(request.DateOfBirth);
                if (user == null)
                {
                    
                    if (isEmail){
                        // This duplicate check ignores GoogleId: an active account with this email
                        // in the same config blocks sign-up even when it is linked to a different
                        // Google id or none.
                        user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.Email==request.EmailOrPhoneNo && x.IsActive == true  && x.ApplicationConfigId==request.ApplicationConfigId);
                        if(user!=null)
                        {
                            // The return carries only Message, with no Token or User; the text
                            // stays as written unless isZawgyi is true.
                            response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                            response.Message = isZawgyi? Rabbit.Uni2Zg(response.Message) :response.Message;
                            return response;
                        }
                        // A new account is a Buyer with LoginMethod "google", the parsed dob and
                        // the request's ApplicationConfigId.
                        user = new User()
                        {
                            Email = request.EmailOrPhoneNo,
                            UserTypeId = (int)EnumType.UserType.Buyer,
                            Name = request.Name,
                            CreatedDate = currentDate,
                            CreatedBy = 1,
                            GoogleId = request.GoogleId,
                            DateOfBirth=dob,
                            IsActive=true,
                            LoginMethod="google",
                            ApplicationConfigId=request.ApplicationConfigId
                        };
                        // Saved before GenerateToken so the inserted row's Id is available to the
                        // token, the upload key and the image row.
                        _context.User.Add(user);
                        //save changes
                        await _context.SaveChangesAsync();
                        log.Info("GenerateToken user info => "+JsonConvert.SerializeObject(user));
                        TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

                        // The same if/else appears in every path: a loaded token row has its
                        // access and refresh tokens overwritten in place; otherwise AutoMapper
                        // builds a new UserToken from tokenResponse.
                        if (user.UserToken != null)
                        {
                            log.Info("User!=null => token updated");
                            user.UserToken.AccessToken = tokenResponse.AccessToken;
                            user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                        }
                        else
                        {
                            // Nothing is saved at this point; the tracked user carries the new
                            // token into the SaveChangesAsync that follows the image row.
                            user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                            log.Info("User == null => token created");
                        }
                        response.Token = tokenResponse;
                        ImgUrlResponse img = new ImgUrlResponse();
                        // request.UserImage is dereferenced without a check, so a request without
                        // it reaches the catch block after the user row is already committed.
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);
                        // MiniUrl gets the same ThumbnailPath as ThumbnailUrl.
                        var userImage = new UserImage() {
                            Url=img.ImgPath,
                            ThumbnailUrl=img.ThumbnailPath,
                            MiniUrl=img.ThumbnailPath,
                            CreatedDate=DateTime.Now,
                            CreatedBy=user.Id,
                            UserId=user.Id

                        };
                        _context.UserImage.Add(userImage);
                        // A single save writes both the image row and the token attached a few
                        // steps earlier.
                        await _context.SaveChangesAsync();
                        userResponse.Id = user.Id;
                        userResponse.GoogleId = user.GoogleId;
                        userResponse.Email = user.Email;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        // PhoneNo is sent back as an empty string because this account was created
                        // from an email.
                        userResponse.PhoneNo = "";
                        response.StatusCode = 200;
                        response.User = userResponse;
                    }
                    else{
                        // Mirrors the email branch, comparing the raw EmailOrPhoneNo with PhoneNo
                        // exactly as sent.
                        user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo==request.EmailOrPhoneNo && x.IsActive == true  && x.ApplicationConfigId==request.ApplicationConfigId);

                        if(user!=null)
                        {
                            response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                            response.Message = isZawgyi? Rabbit.Uni2Zg(response.Message) :response.Message;
                            return response;
                        }
                        // Differs from the email branch by using DateTime.Now rather than
                        // currentDate and by leaving Email unset.
                        user = new User()
                        {
                            PhoneNo = request.EmailOrPhoneNo,
                            UserTypeId = (int)EnumType.UserType.Buyer,
                            Name = request.Name,
                            CreatedDate = DateTime.Now,
                            CreatedBy = 1,
                            GoogleId = request.GoogleId,
                            DateOfBirth=dob,
                            IsActive=true,
                            LoginMethod="google",
                            ApplicationConfigId=request.ApplicationConfigId

                        };
                        _context.User.Add(user);
                        //save changes
                        await _context.SaveChangesAsync();
                        TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

                        if (user.UserToken != null)
                        {
                            user.UserToken.AccessToken = tokenResponse.AccessToken;
                            user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                        }
                        else
                        {
                            user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                        }
                        response.Token = tokenResponse;
                        ImgUrlResponse img = new ImgUrlResponse();
                        // Same upload and image-row steps as the email branch; the token on the
                        // tracked user is written by the save after the image row is added.
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);
                        var userImage = new UserImage() {
                            Url=img.ImgPath,
                            ThumbnailUrl=img.ThumbnailPath,
                            MiniUrl=img.ThumbnailPath,
                            CreatedDate=DateTime.Now,
                            CreatedBy=user.Id,
                            UserId=user.Id

                        };
                        _context.UserImage.Add(userImage);
                        await _context.SaveChangesAsync();
                        userResponse.Id = user.Id;
                        userResponse.GoogleId = user.GoogleId;
                        userResponse.PhoneNo = user.PhoneNo;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        // Returns whatever Email the new row holds, and this branch never sets it.
                        userResponse.Email = user.Email;

                        response.StatusCode = 200;
                        response.User = userResponse;
                    }
                }
                else
                {
                    // Existing Google user: no duplicate check runs, and the request's name, birth
                    // date and contact are not applied; only tokens and the image are refreshed.
                    TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

                    if (user.UserToken != null)
                    {
                        user.UserToken.AccessToken = tokenResponse.AccessToken;
                        user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                    }
                    else
                    {
                        user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                    }
                    
                    userResponse.Id = user.Id;
                    userResponse.GoogleId = user.GoogleId;
                    userResponse.Name = user.Name;
                    userResponse.Gender = user.Gender;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.CityId = user.CityId;
                    userResponse.TownshipId = user.TownshipId;
                    userResponse.Address = user.Address;
                    // isEmail only shapes the response here. The field the client did not sign in
                    // with becomes an empty string when null, and the field it did sign in with is
                    // returned as stored.
                    if (isEmail){
                        userResponse.Email = user.Email;
                        userResponse.PhoneNo = user.PhoneNo ==null? "" : user.PhoneNo;
                    }
                    else{
                        userResponse.Email = user.Email == null?"":user.Email;
                        userResponse.PhoneNo = user.PhoneNo ;
                    }
                    ImgUrlResponse img = new ImgUrlResponse();
                    // Only the first image row found for the user is used: it is updated in place,
                    // or a new row is added when none exists.
                    var userImageRes = await _context.UserImage.Where(x=>x.UserId == user.Id).FirstOrDefaultAsync();
                    if(userImageRes != null)
                    {
                        // Each login of an existing user uploads the submitted image again,
                        // whichever branch runs.
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);
                        userImageRes.Url = img.ImgPath;
                        userImageRes.ThumbnailUrl = img.ThumbnailPath;
                        userImageRes.MiniUrl = img.ThumbnailPath;

                    }else
                    {
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);
                        var userImage = new UserImage() {
                            Url=img.ImgPath,
                            ThumbnailUrl=img.ThumbnailPath,
                            MiniUrl=img.ThumbnailPath,
                            CreatedDate=DateTime.Now,
                            CreatedBy=user.Id,
                            UserId=user.Id

                        };
                        _context.UserImage.Add(userImage);
                        await _context.SaveChangesAsync();

                    }


                    // Saves the token changes and, when an image row already existed, its new
                    // URLs; in the other branch the earlier save has already written both.
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    response.Token = tokenResponse;
                    response.User = userResponse;
                }

                return response;
            }
            catch (Exception e)
            {
                // The failure goes to LogMsg and to _logService with the whole request as JSON,
                // including the image string. It is then rethrown so the caller still receives an
                // exception.
                LogMsg.Error("GoogleLogin",e);
                string jsonReq = JsonConvert.SerializeObject(request);
                var logReq = new Dtos.LoggerService.InfoRequest
                {
                    Description = "Error occurred processing google login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "0",
                    MethodName = "Googlelogin",
                    Status = "fail",
                    ActionName = "Googlelogin",
                    StatusCode = StatusCodes.Status500InternalServerError.ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = "",
                };

                _logService.Error(logReq, e);
                throw e;
            }
        }

        /// <summary>
        /// Follows the same three-way flow as GoogleLogin, keyed on AppleId, and handles no images.
        /// A missing Name may be filled from an earlier account with this AppleId. New email
        /// accounts are then registered with _memberPointServices, and new phone accounts get a
        /// UserPhoneVerify row.
        /// </summary>
        public async Task<LoginResponse> AppleLogin(AppleLoginRequest request)
        {
            try
            {
                
                bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
                LoginResponse response = new LoginResponse();
                DateTime currentDate = DateTime.Now;
                var userResponse = new UserResponse();
                // Starts as an empty User, so the fallbacks below read only unset fields when Name
                // was supplied and no lookup ran.
                var old_user = new User();
                var user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.AppleId == request.AppleId && x.IsActive == true  && x.ApplicationConfigId==request.ApplicationConfigId );
                bool isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                if (user == null)
                {
                    // Worked case: Name is null, and only an inactive account with this AppleId
                    // exists in the config. old_user becomes that row, and its Name, DateOfBirth
                    // and Email or PhoneNo fill whichever request fields are null. If no row
                    // exists at all, a 400 with "Fill Your Name" is returned.
                    if(request.Name == null){
                        // Unlike the first lookup, this one does not require IsActive, so a
                        // deactivated account can supply the missing details.
                        old_user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.AppleId == request.AppleId && x.ApplicationConfigId==request.ApplicationConfigId );
                        if(old_user == null){
                            response.StatusCode = StatusCodes.Status400BadRequest;
                            response.Message = "Fill Your Name";
                        return response;
                        }
                    }                    
                    if (isEmail){
                        // Checks for duplicates by email alone in the same config, as GoogleLogin
                        // does.
                        user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.Email==request.EmailOrPhoneNo && x.IsActive == true  && x.ApplicationConfigId==request.ApplicationConfigId);
                        if(user!=null)
                        {
                            response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                            response.Message = isZawgyi? Rabbit.Uni2Zg(response.Message) :response.Message;
                            return response;
                        }

                        // Each ?: prefers the request value and falls back to old_user, which
                        // stays the blank User unless Name was null.
                        user = new User()
                        {
                            Email = (request.EmailOrPhoneNo == null) ? old_user.Email : request.EmailOrPhoneNo,
                            UserTypeId = (int)EnumType.UserType.Buyer,
                            Name = (request.Name == null)? old_user.Name :request.Name  ,
                            DateOfBirth = (request.DateOfBirth == null)? old_user.DateOfBirth : request.DateOfBirth ,
                            CreatedDate = currentDate,
                            CreatedBy = 1,
                            AppleId= request.AppleId,
                            IsActive = true,
                            LoginMethod="apple",
                            ApplicationConfigId=request.ApplicationConfigId
                        };
                        _context.User.Add(user);
                        //save changes
                        await _context.SaveChangesAsync();
                         TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

                        if (user.UserToken != null)
                        {
                            user.UserToken.AccessToken = tokenResponse.AccessToken;
                            user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                        }
                        else
                        {
                            user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                        }
                        
                        // Saved before SetConfigLevelToNewMember, so the user and its token row
                        // are committed when the access token is passed on.
                        await _context.SaveChangesAsync();
                        // Registers the new member with the point service, using the new user's
                        // Id, its fresh access token and the config id.
                        ResponseStatus newMember = await _memberPointServices.SetConfigLevelToNewMember(user.Id,user.UserToken.AccessToken,request.ApplicationConfigId);
                        response.Token = tokenResponse;
                        userResponse.Id = user.Id;
                        userResponse.AppleId = user.AppleId;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.Email = user.Email;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        // PhoneNo is sent back empty because this account was created from an
                        // email.
                        userResponse.PhoneNo = "";
                        response.StatusCode = 200;
                        response.User = userResponse;
                    }
                    else{
                        // This lookup also requires the AppleId, so it matches only an active
                        // account linked to this Apple id with this phone number, unlike the email
                        // check above.
                        user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.AppleId == request.AppleId && x.PhoneNo==request.EmailOrPhoneNo && x.IsActive == true  && x.ApplicationConfigId==request.ApplicationConfigId);

                        if(user!=null)
                        {
                            response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                            response.Message = isZawgyi? Rabbit.Uni2Zg(response.Message) :response.Message;
                            return response;
                        }

                        // PhoneNo falls back to old_user.PhoneNo only when EmailOrPhoneNo is null;
                        // Email is left unset.
                        user = new User()
                        {
                            PhoneNo = (request.EmailOrPhoneNo == null) ? old_user.PhoneNo : request.EmailOrPhoneNo,
                            UserTypeId = (int)EnumType.UserType.Buyer,
                            Name = (request.Name == null)?old_user.Name:request.Name,
                            DateOfBirth = (request.DateOfBirth == null)? old_user.DateOfBirth : request.DateOfBirth,
                            CreatedDate = DateTime.Now,
                            CreatedBy = 1,
                            AppleId= request.AppleId,
                            IsActive = true,
                            LoginMethod="apple",
                            ApplicationConfigId=request.ApplicationConfigId

                        };
                        
                        _context.User.Add(user);
                         //save changes
                        await _context.SaveChangesAsync();
                        TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

                        if (user.UserToken != null)
                        {
                            user.UserToken.AccessToken = tokenResponse.AccessToken;
                            user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                        }
                        else
                        {
                            user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                        }


                        // Phone accounts get a verification row whose IsVerified value comes from
                        // the config's auto-verify setting, not from any check made in this call.
                        var userPhoneVerify = new UserPhoneVerify()
                        {
                            UserId = user.Id,
                            IsVerified = _Services.GetAutoVerifyStatus(request.ApplicationConfigId),
                            PhoneNo = user.PhoneNo,
                            CreatedBy = user.Id,
                            CreatedDate = DateTime.Now
                        };
                        _context.UserPhoneVerify.Add(userPhoneVerify);
                        // One save writes the verification row together with the token attached to
                        // the tracked user above.
                        await _context.SaveChangesAsync();
                        response.Token = tokenResponse;
                        userResponse.Id = user.Id;
                        userResponse.AppleId = user.AppleId;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.PhoneNo = user.PhoneNo;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        userResponse.Email = user.Email;

                        response.StatusCode = 200;
                        response.User = userResponse;
                    }
                }
                else
                {
                    // Existing Apple user: tokens are reissued and the response is built from the
                    // stored row; the request's name, birth date and contact are not applied.
                    TokenResponse tokenResponse = _Services.GenerateToken(user, AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

                    if (user.UserToken != null)
                    {
                        user.UserToken.AccessToken = tokenResponse.AccessToken;
                        user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                    }
                    else
                    {
                        user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                    }

                    userResponse.Id = user.Id;
                    userResponse.AppleId = user.AppleId;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.Name = user.Name;
                    userResponse.Gender = user.Gender;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.CityId = user.CityId;
                    userResponse.TownshipId = user.TownshipId;
                    userResponse.Address = user.Address;
                    // As in GoogleLogin, isEmail only decides which contact field is blanked when
                    // null in the response.
                    if (isEmail){
                        userResponse.Email = user.Email;
                        userResponse.PhoneNo = user.PhoneNo ==null? "" : user.PhoneNo;
                    }
                    else{
                        userResponse.Email = user.Email == null?"":user.Email;
                        userResponse.PhoneNo = user.PhoneNo;
                    }
                    // Writes the refreshed token, the only change made in this path.
                    await _context.SaveChangesAsync();
                    response.StatusCode = 200;
                    response.Token = tokenResponse;
                    response.User = userResponse;
                }

                return response;
            }
            catch (Exception e)
            {
                // Logs twice and rethrows as GoogleLogin does, tagged with AppleLogin.
                LogMsg.Error("AppleLogin",e);
                string jsonReq = JsonConvert.SerializeObject(request);
                var logReq = new Dtos.LoggerService.InfoRequest
                {
                    Description = "Error occurred processing apple login at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "0",
                    MethodName = "AppleLogin",
                    Status = "fail",
                    ActionName = "AppleLogin",
                    StatusCode = StatusCodes.Status500InternalServerError.ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = "",
                };

                _logService.Error(logReq, e);
                throw e;
            }
        }
    }
}
