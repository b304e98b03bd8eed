/*
 * Signs users in and returns a LoginResponse with a token pair and a user summary. Login checks an
 * email or phone number and password against an active user of the requested type and application
 * config. FacebookLogin finds a user by FacebookId; if none exists it creates one from the email
 * or phone number and stores a phone-verify row and a profile image, or refuses if that email or
 * phone number already has an account. Both paths write the tokens onto the user's tracked
 * UserToken before saving through the shared AuthContext. User-facing messages are picked by
 * request.Language and some are converted to Zawgyi when the request calls for it.
 */
using System;
using AutoMapper;
using Newtonsoft.Json;
using Auth.API.Context;
using Auth.API.Helpers;
using Auth.API.Models;
using Auth.API.Dtos;
using Auth.API.Dtos.LoggerService;
using Auth.API.Const;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Dtos.AuthDto;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using log4net;
using log4net.Config;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        private readonly AuthContext _context;
        private readonly IMapper _mapper;
        private readonly IDeliveryServices _deliServices;
        /// <summary>
        /// Used here for email validation, password hash checks, token generation, auto-verify
        /// status and image upload to S3.
        /// </summary>
        private readonly IAuthServices _Services;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IOtherApplicationServices _otherAppServices;
        private readonly ILoggerService _logService;
        private readonly IMemberPointServices _memberPointServices;
        List<int> applicationConfigIdsForOTPAccess = new List<int>();
        private readonly List<int> OrderUserByLastActiveUsedProductId = new List<int>() {
            23
        };

        /// <summary>
        /// All dependencies come from the constructor; this partial holds no other per-request
        /// state beyond the two lists above.
        /// </summary>
        public AuthRepository(AuthContext context, IMapper mapper, IDeliveryServices deliServices, 
        IHttpContextAccessor httpContextAccessor, IAuthServices Services, IOtherApplicationServices otherAppServices,
        ILoggerService logService, IMemberPointServices memberPointServices)
        {
            _context = context;
            _mapper = mapper;
            _deliServices = deliServices;
            _httpContextAccessor = httpContextAccessor;
            _Services = Services;
            _otherAppServices = otherAppServices;
            _logService = logService;
            _memberPointServices = memberPointServices;
        }

        public async Task<LoginResponse> Login(LoginRequest request)
        {
            // Computed once per call and applied to most Myanmar messages before return, so text
            // reaches Zawgyi clients in their encoding.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            LoginResponse response = new LoginResponse();
            UserResponse userResponse = new UserResponse();
            // Decides phone versus email lookup. LINQ All returns true for an empty string, so ""
            // is treated as a phone number, while "+959..." has a non-digit and goes to email
            // validation instead. A null value makes All throw.
            bool digitsOnly = request.EmailOrPhoneNo.All(char.IsDigit);
            bool isEmail = false;
            int userTypeId = 0;

            // Any UserType other than "seller" or "buyer" leaves userTypeId at 0, and the lookup
            // then only matches users stored with type 0.
            if(request.UserType == "seller")
            {
                userTypeId = (int)EnumType.UserType.Seller;
            }

            if(request.UserType == "buyer")
            {
                userTypeId = (int)EnumType.UserType.Buyer;
            }

            User user;

            // The match needs IsActive, the resolved user type and the same ApplicationConfigId,
            // so one phone number can hold separate accounts per type and per application.
            // UserToken is included so the token update below changes the existing row instead of
            // adding one.
            if (digitsOnly)
            {
                user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == userTypeId && x.ApplicationConfigId == request.ApplicationConfigId);
            }
            else
            {
                // Input that is not all digits must pass email validation. Otherwise the call
                // stops here with 401 and never queries the database.
                isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                if (isEmail)
                {
                    user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == userTypeId && x.ApplicationConfigId == request.ApplicationConfigId);
                }
                else
                {
                    // Message is chosen only for English, Myanmar and Chinese; for any other
                    // Language value it stays unset before the Zawgyi step.
                    response.StatusCode = 401;
                    if (request.Language == (int)MultilingualConst.ENGLISH) {
                        response.Message = "Please enter the correct Email.";
                    } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                        response.Message = "**မှန်ကန်သော အီးမေးလ်ကို ထည့်သွင်းပါ";
                    } else if (request.Language == (int)MultilingualConst.CHINESE) {
                        response.Message = "请输入正确的邮箱";
                    }
                    response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                    return response;
                }
            }

            // No active user matched. The wording depends on whether the input was taken as an
            // email or a phone number, and the status is 401 either way.
            if (user == null)
            {
                response.StatusCode = 401;
                if(isEmail) {
                    if (request.Language == (int)MultilingualConst.ENGLISH) {
                        response.Message = "Email is invalid. \r \n \r \n No account is linked to the email you entered. \r \n Please check again";
                    } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                        response.Message = "**အီးမေးလ်မှားယွင်းနေပါသည် \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ။ \r\n နောက်တစ်ခေါက်ထပ်မံ စစ်ဆေးပါ။";
                    } else if (request.Language == (int)MultilingualConst.CHINESE) {
                        response.Message = "电子邮件无效 \r\n \r\n 没有帐户与您输入的电子邮件相关联 \r\n 请再次检查";
                    }
                }else{
                    // Application config 16 gets its own phone message. Here every non-English
                    // language, Chinese included, gets the Myanmar text.
                    if(request.ApplicationConfigId == 16){
                        if (request.Language == (int)MultilingualConst.ENGLISH) {
                            response.Message = "Invalid Phone Number \r\n Or \r\n  Haven't registered yet?  \r\n Please check again.";
                        }else {
                            response.Message = "**ဖုန်းနံပါတ် မှားယွင်းနေပါသည်။ \r\n သို့မဟုတ် \r\n Register မလုပ်ရသေးဘူးလား။ \r\n ထပ်မံ စစ်ဆေးပေးပါ။";
                        }

                    }else{
                        if (request.Language == (int)MultilingualConst.ENGLISH) {
                            response.Message = "**Invalid phone number \r \n \r \n No account is associated with the phone number you entered. \r \n Please check again.";
                        } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                            response.Message = "**ဖုန်းနံပါတ်မှားယွင်းနေပါသည် \r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ။ \r\n နောက်တစ်ခေါက်ထပ်မံ စစ်ဆေးပါ။";
                        } else if (request.Language == (int)MultilingualConst.CHINESE) {
                            response.Message = "无效的电话号码 \r\n \r\n 没有帐户与您输入的电话号码相关联 \r\n 请再次检查";
                        }
                    }
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // BLOCK FOR FACEBOOK & APPLE LOGIN
            if (user.LoginMethod == "facebook")
            {
                // Accounts created through Facebook or Apple sign-in are refused here before any
                // password check. These two messages skip the Zawgyi conversion used by the other
                // failures.
                response.StatusCode = 401;
                if(request.Language == (int)MultilingualConst.ENGLISH){
                    response.Message = "This Phone Number is linked with a Facebook account. Please login with Facebook account.";
                }else if(request.Language == (int)MultilingualConst.MYANMAR){
                    response.Message = "ဤဖုန်းနံပါတ်သည် Facebook အကောင့်နှင့် ချိတ်ဆက်ထားပြီး ဖြစ်သဖြင့် Facebook account ဖြင့် လော့ဂ်အင်၀င်ပေးပါ။";
                }else if(request.Language == (int)MultilingualConst.CHINESE){
                    response.Message = "此电话号码与 Facebook 帐户相关联。请使用 Facebook 帐户登录。";
                }
                return response;
            }

            if (user.LoginMethod == "apple")
            {
                response.StatusCode = 401;
                if(request.Language == (int)MultilingualConst.ENGLISH){
                    response.Message = "This Phone Number is linked with a Apple ID. Please login with Apple ID.";
                }else if(request.Language == (int)MultilingualConst.MYANMAR){
                    response.Message = "ဤဖုန်းနံပါတ်သည် Apple ID နှင့် ချိတ်ဆက်ထားပြီး ဖြစ်သဖြင့် Apple ID ဖြင့် လော့ဂ်အင်၀င်ပေးပါ။";
                }else if(request.Language == (int)MultilingualConst.CHINESE){
                    response.Message = "此电话号码与 Apple 帐户相关联。请使用 Apple 帐户登录。";
                }
                return response;
            }

            // Checks the supplied password against the stored hash and salt. The Facebook/Apple
            // checks come first, so those users get the sign-in-method message and never a
            // wrong-password one.
            if (!_Services.VerifyPasswordHash(request.Password,user.PasswordHash,user.PasswordSalt))
            {
                response.StatusCode = 401;
                if (request.Language == (int)MultilingualConst.ENGLISH) {
                    response.Message = "The password you entered is incorrect. \r \n Try again";
                } else if (request.Language == (int)MultilingualConst.MYANMAR) {
                    response.Message = "** သင်ထည့်သွင်းထားသော စကားဝှက် မှားယွင်းနေပါသည်။ \r\n နောက်တစ်ခေါက်ထပ်မံ ကြိုးစားပါ။";
                } else if (request.Language == (int)MultilingualConst.CHINESE) {
                    response.Message = "您输入密码不正确 \r \n 再试一次";
                }
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // A fresh access and refresh token pair is issued for the user and application config
            // on every successful password login.
            TokenResponse tokenResponse = _Services.GenerateToken(user,AuthConst.TOKEN_SECRET,request.ApplicationConfigId);

            // An existing UserToken row is updated in place, so each user keeps one token row
            // whose values are replaced at each login. Otherwise a new one is mapped from the
            // token response and attached to the tracked user.
            if (user.UserToken != null)
            {
                user.UserToken.AccessToken = tokenResponse.AccessToken;
                user.UserToken.RefreshToken = tokenResponse.RefreshToken;
            }
            else
            {
                user.UserToken = _mapper.Map<UserToken>(tokenResponse);
            }
            // Persists the token change through change tracking on the user loaded above.
            await _context.SaveChangesAsync();

            userResponse.Id = user.Id;
            userResponse.FacebookId = user.FacebookId;
            userResponse.Name = user.Name;
            userResponse.Gender = user.Gender;
            userResponse.DateOfBirth = user.DateOfBirth;
            userResponse.CityId = user.CityId;
            userResponse.TownshipId = user.TownshipId;
            userResponse.Address = user.Address;
            userResponse.RoleId = user.RoleId;
            // PasswordReset is nullable on the user; null is reported as false.
            userResponse.PasswordReset = user.PasswordReset == null ? false : user.PasswordReset;

            // Only the identifier used to sign in is echoed. An email login returns PhoneNo as ""
            // and a phone login returns Email as "", whatever else is stored.
            if(isEmail){
                userResponse.Email = user.Email;
                userResponse.PhoneNo = "";
            }else{
                userResponse.PhoneNo = user.PhoneNo;
                userResponse.Email = "";
            }

            response.StatusCode = 200;
            response.Token = tokenResponse;
            response.User = userResponse;
            return response;
        }

        public async Task<LoginResponse> FacebookLogin(FacebookLoginRequest request)
        {
            try {
                // The whole method runs inside a try so any failure, including a database, upload
                // or date error, is logged before being rethrown.
                bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
                LoginResponse response = new LoginResponse();
                var currentDate = DateTime.Now;

                UserResponse userResponse = new UserResponse();
                // First lookup is by FacebookId alone among active users of this application
                // config, with no user type filter. A hit takes the returning-user branch further
                // down.
                User user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.FacebookId == request.FacebookId && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);

                // The email check decides which column the duplicate check and new account use.
                // Anything that fails it is treated as a phone number, with no digit check.
                bool isEmail = _Services.ValidateEmail(request.EmailOrPhoneNo);
                // Parsed before the branch, so a date Convert.ToDateTime cannot parse fails
                // existing-user logins too. A null value becomes DateTime.MinValue.
                DateTime dob = Convert.ToDateTime(request.DateOfBirth);

                // No account is tied to this FacebookId yet, so the request is handled as a
                // Facebook sign-up.
                if (user == null)
                {
                    if (isEmail)
                    {
                        user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.Email == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);
                        // An active account already uses this email in the same application. A
                        // Myanmar-only message is returned with no token, no user and no
                        // StatusCode assigned in this method.
                        if (user != null) {
                            response.Message = "ယခု အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။ \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                            response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                            return response;
                        }

                        // New Facebook accounts are always buyers, marked active with LoginMethod
                        // "facebook", which is what makes Login refuse password sign-in for them
                        // later. CreatedBy is fixed to 1.
                        user = new User
                        {
                            Email = request.EmailOrPhoneNo,
                            UserTypeId = (int)EnumType.UserType.Buyer,
                            Name = request.Name,
                            CreatedDate = currentDate,
                            CreatedBy = 1,
                            FacebookId = request.FacebookId,
                            DateOfBirth = dob,
                            IsActive = true,
                            LoginMethod = "facebook",
                            ApplicationConfigId = request.ApplicationConfigId
                        };

                        // Saved before the token and related rows are built so they can use the
                        // stored user's Id.
                        _context.User.Add(user);
                        await _context.SaveChangesAsync();

                        log.Info("GenerateToken user info => " + JsonConvert.SerializeObject(user));

                        // Either branch below leaves user.UserToken non-null, and the token
                        // overwrite after the next save depends on that.
                        TokenResponse tokenResponse = _Services.GenerateToken(user,AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                        if (user.UserToken != null)
                        {
                            log.Info("User!=null => token generated for user " + user.Id);
                            user.UserToken.AccessToken = tokenResponse.AccessToken;
                            user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                        }
                        else
                        {
                            user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                            log.Info("User == null => token generated for user " + user.Id);
                        }

                        // Records the phone verification state; IsVerified comes from the
                        // application config. PhoneNo is copied from the user, which this email
                        // branch never sets.
                        UserPhoneVerify userPhoneVerify = new UserPhoneVerify
                        {
                            UserId = user.Id,
                            IsVerified = _Services.GetAutoVerifyStatus(request.ApplicationConfigId),
                            PhoneNo = user.PhoneNo,
                            CreatedBy = user.Id,
                            CreatedDate = DateTime.Now
                        };

                        _context.UserPhoneVerify.Add(userPhoneVerify);
                        await _context.SaveChangesAsync();

                        // After the second save the user is read back by Id and a new token pair
                        // is generated from that copy. It overwrites the values on user.UserToken
                        // and becomes the token returned.
                        User _user = _context.User.Where(x => x.Id == user.Id).SingleOrDefault();
                        TokenResponse _tokenResponse = _Services.GenerateToken(_user,AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                        user.UserToken.AccessToken = _tokenResponse.AccessToken;
                        user.UserToken.RefreshToken = _tokenResponse.RefreshToken;
                        tokenResponse = _tokenResponse;

                        response.Token = tokenResponse;

                        ImgUrlResponse img = new ImgUrlResponse();
                        // Uploads the image string and extension from the request under the user
                        // profile path keyed by user.Id. request.UserImage must be non-null here.
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);

                        // MiniUrl reuses the thumbnail path because the upload result gives only
                        // an image path and a thumbnail path.
                        UserImage userImage = new UserImage
                        {
                            Url = img.ImgPath,
                            ThumbnailUrl = img.ThumbnailPath,
                            MiniUrl = img.ThumbnailPath,
                            CreatedDate = DateTime.Now,
                            CreatedBy = user.Id,
                            UserId = user.Id
                        };

                        _context.UserImage.Add(userImage);
                        
                        // This save writes the image row and the replacement token values
                        // together.
                        await _context.SaveChangesAsync();

                        // Sets up the member-point level for the new account, passing its new
                        // access token and application config.
                        ResponseStatus newMember = await _memberPointServices.SetConfigLevelToNewMember(user.Id, user.UserToken.AccessToken, request.ApplicationConfigId);
                        userResponse.Id = user.Id;
                        userResponse.FacebookId = user.FacebookId;
                        userResponse.Email = user.Email;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        // The sign-up used an email, so PhoneNo is returned as "".
                        userResponse.PhoneNo = "";

                        response.StatusCode = 200;
                        response.User = userResponse;
                    }
                    else
                    {
                        // Same flow as the email branch, keyed on PhoneNo: refuse if an active
                        // account in this application already has the number, else create it.
                        user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.ApplicationConfigId == request.ApplicationConfigId);
                        if (user != null) {
                            response.Message = "ယခု ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ Login ဝင်ပါ။";
                            response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                            return response;
                        }

                        // The phone number becomes the account's PhoneNo and Email stays unset;
                        // the other fields match the email sign-up.
                        user = new User
                        {
                            PhoneNo = request.EmailOrPhoneNo,
                            UserTypeId = (int)EnumType.UserType.Buyer,
                            Name = request.Name,
                            CreatedDate = DateTime.Now,
                            CreatedBy = 1,
                            FacebookId = request.FacebookId,
                            DateOfBirth = dob,
                            IsActive = true,
                            LoginMethod = "facebook",
                            ApplicationConfigId = request.ApplicationConfigId
                        };

                        // Saved first so user.Id exists for the verify row, token, image and
                        // member-point calls that follow.
                        _context.User.Add(user);
                        await _context.SaveChangesAsync();

                        // An existing UserToken is updated; otherwise one is mapped from the
                        // response, so user.UserToken is non-null for the overwrite below.
                        TokenResponse tokenResponse = _Services.GenerateToken(user,AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

                        if (user.UserToken != null)
                        {
                            user.UserToken.AccessToken = tokenResponse.AccessToken;
                            user.UserToken.RefreshToken = tokenResponse.RefreshToken;
                        }
                        else
                        {
                            user.UserToken = _mapper.Map<UserToken>(tokenResponse);
                        }

                        // Here PhoneNo carries the number from the request, since this branch set
                        // it on the user.
                        UserPhoneVerify userPhoneVerify = new UserPhoneVerify
                        {
                            UserId = user.Id,
                            IsVerified = _Services.GetAutoVerifyStatus(request.ApplicationConfigId),
                            PhoneNo = user.PhoneNo,
                            CreatedBy = user.Id,
                            CreatedDate = DateTime.Now
                        };

                        _context.UserPhoneVerify.Add(userPhoneVerify);
                        await _context.SaveChangesAsync();

                        // Reloads the user by Id after the verify row is saved and issues the
                        // token pair that is finally stored and returned.
                        User _user = _context.User.Where(x => x.Id == user.Id).SingleOrDefault();
                        TokenResponse _tokenResponse = _Services.GenerateToken(_user,AuthConst.TOKEN_SECRET, request.ApplicationConfigId);
                        user.UserToken.AccessToken = _tokenResponse.AccessToken;
                        user.UserToken.RefreshToken = _tokenResponse.RefreshToken;
                        tokenResponse = _tokenResponse;
                        response.Token = tokenResponse;

                        ImgUrlResponse img = new ImgUrlResponse();
                        // Same profile upload as the email branch; request.UserImage must be
                        // present.
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);

                        UserImage userImage = new UserImage
                        {
                            Url = img.ImgPath,
                            ThumbnailUrl = img.ThumbnailPath,
                            MiniUrl = img.ThumbnailPath,
                            CreatedDate = DateTime.Now,
                            CreatedBy = user.Id,
                            UserId = user.Id
                        };

                        _context.UserImage.Add(userImage);

                        await _context.SaveChangesAsync();

                        // Runs after the image save, using the replaced access token stored on
                        // user.UserToken.
                        ResponseStatus newMember = await _memberPointServices.SetConfigLevelToNewMember(user.Id, user.UserToken.AccessToken, request.ApplicationConfigId);
                        
                        userResponse.Id = user.Id;
                        userResponse.FacebookId = user.FacebookId;
                        userResponse.PhoneNo = user.PhoneNo;
                        userResponse.Name = user.Name;
                        userResponse.Gender = user.Gender;
                        userResponse.DateOfBirth = user.DateOfBirth;
                        userResponse.CityId = user.CityId;
                        userResponse.TownshipId = user.TownshipId;
                        userResponse.Address = user.Address;
                        // Email is copied as stored; a phone sign-up never sets it, so it may be
                        // null, unlike the "" fallbacks used for returning users.
                        userResponse.Email = user.Email;
                        response.StatusCode = 200;
                        response.User = userResponse;
                    }
                }
                else
                {
                    // Returning Facebook user: a new token pair replaces the stored one or creates
                    // the row, and no password or LoginMethod check is made.
                    TokenResponse tokenResponse = _Services.GenerateToken(user,AuthConst.TOKEN_SECRET, request.ApplicationConfigId);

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
                    userResponse.FacebookId = user.FacebookId;
                    userResponse.Name = user.Name;
                    userResponse.Gender = user.Gender;
                    userResponse.DateOfBirth = user.DateOfBirth;
                    userResponse.CityId = user.CityId;
                    userResponse.TownshipId = user.TownshipId;
                    userResponse.Address = user.Address;
                    
                    // Unlike Login, both identifiers are returned; whichever one the request did
                    // not use falls back to "" when null.
                    if(isEmail){
                        userResponse.Email = user.Email;
                        userResponse.PhoneNo = user.PhoneNo == null ? "" : user.PhoneNo;
                    }else{
                        userResponse.PhoneNo = user.PhoneNo;
                        userResponse.Email = user.Email == null ? "" : user.Email;
                    }

                    // Every returning sign-in uploads the request image again. The first stored
                    // image row gets the new URLs, or a row is added if the user has none.
                    var userImageRes = await _context.UserImage.Where(x => x.UserId == user.Id).FirstOrDefaultAsync();
                    if(userImageRes != null)
                    {
                        ImgUrlResponse img = new ImgUrlResponse();
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);

                        userImageRes.Url = img.ImgPath;
                        userImageRes.ThumbnailUrl = img.ThumbnailPath;
                        userImageRes.MiniUrl = img.ThumbnailPath;
                    }
                    else
                    {
                        ImgUrlResponse img = new ImgUrlResponse();
                        img = await _Services.UploadToS3(request.UserImage.UserImageStr, request.UserImage.UserImageStrExtension, AuthConst.AWS_USER_PROFILE, user.Id);

                        UserImage userImage = new UserImage
                        {
                            Url = img.ImgPath,
                            ThumbnailUrl = img.ThumbnailPath,
                            MiniUrl = img.ThumbnailPath,
                            CreatedDate = DateTime.Now,
                            CreatedBy = user.Id,
                            UserId = user.Id
                        };

                        _context.UserImage.Add(userImage);
                        await _context.SaveChangesAsync();
                    }

                    // Saves the token change and any URL updates on the tracked image row; the
                    // newly added image row was already saved just above.
                    await _context.SaveChangesAsync();

                    response.StatusCode = 200;
                    response.Token = tokenResponse;
                    response.User = userResponse;
                }

                return response;
            } catch (Exception e) {
                // The error goes to the local log and, with the serialized request and status
                // "500", to the logger service.
                LogMsg.Error("ForgetPassword", e);
                string jsonReq = JsonConvert.SerializeObject(request);
                InfoRequest logReq = new InfoRequest
                {
                    Description = "Error occurred processing forget password at " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                    RequestJson = jsonReq,
                    PlatForm = "1", //1 for backend by default
                    MethodName = "ForgetPassword",
                    Status = "fail",
                    ActionName = "ForgotPassword",
                    StatusCode = 500.ToString(),
                    IsNeedPushNotiSent = false,
                    AdditionalReqJson = "",
                };
                _logService.Error(logReq, e);
                // Rethrown after logging, so the caller sees the exception instead of a
                // LoginResponse.
                throw e; 
            }
        }
    }
}
