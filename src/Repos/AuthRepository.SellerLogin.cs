/*
 * Signs in a seller by phone number or UniqueId and password, then returns a token, user details,
 * application config and settings. It looks up an active seller, checks the password against the
 * stored hash and salt, and either updates the user's existing token row or creates a new one
 * before saving. Failed lookups and failed passwords both return a 401 with a fixed message,
 * converted with Rabbit.Uni2Zg when the request is flagged as Zawgyi. On success, null user fields
 * are replaced with defaults, and the dashboard URL is picked by application config id.
 */
using System;
using System.Linq;
using System.Transactions;
using System.Threading.Tasks;
using AutoMapper;
using Auth.API.Models;
using Auth.API.Const;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Repos;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<LoginResponse> SellerLogin(SellerLoginRequest request)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var response = new LoginResponse();
            var userDetail = new UserResponse();
            // All on an empty string returns true, so empty input takes the phone path. "0912345"
            // also takes the phone path, while "+95912345" has a '+' and is matched against
            // UniqueId instead.
            var isNumber = request.EmailOrPhoneNo.All(char.IsDigit);
            bool isEmail = false;
            int userTypeId = (int)EnumType.UserType.Seller;
            User user;
            if (isNumber) {
                // UserToken is eager-loaded so the token update further down changes a tracked
                // row. Without the Include, UserToken would be null and a new token would be
                // mapped on every login. If several active sellers match, FirstOrDefault takes the
                // first one.
                user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.PhoneNo == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == userTypeId);
            } else {
                user = await _context.User.Include(t=>t.UserToken).FirstOrDefaultAsync(x => x.UniqueId == request.EmailOrPhoneNo && x.IsActive == true && x.UserTypeId == userTypeId);
            }
            if (user == null)  {
                response.StatusCode = (int)StatusCode.Status401;
                if (isEmail) {
                    response.Message = "**အီးမေးလ်မှားယွင်းနေပါသည် \r\n \r\n သင်ထည့်သွင်းထားသော အီးမေးလ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ။ \r\n နောက်တစ်ခေါက်ထပ်မံ စစ်ဆေးပါ။";
                } else {
                    response.Message = "**ဖုန်းနံပါတ်မှားယွင်းနေပါသည် \r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်နှင့် ချိတ်ဆက်ထားသော အကောင့်မရှိပါ။ \r\n နောက်တစ်ခေါက်ထပ်မံ စစ်ဆေးပါ။";
                }
                // The message is built in Unicode and converted only at the end, so each branch
                // above needs just one Unicode string.
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }
            // This returns the same 401 status as an unknown account; only the message shows which
            // check failed.
            if (!_Services.VerifyPasswordHash(request.Password, user.PasswordHash, user.PasswordSalt)) {
                response.StatusCode = (int)StatusCode.Status401;
                response.Message = "**စကားဝှက် မှားယွင်းနေပါသည်။ \r\n \r\n သင်ထည့်သွင်းထားသော စကားဝှက် မှားယွင်းနေပါသည်။ \r\n နောက်တစ်ခေါက်ထပ်မံ ကြိုးစားပါ။";
                response.Message = isZawgyi ? Rabbit.Uni2Zg(response.Message) : response.Message;
                return response;
            }

            // The token is bound to the user's own application config id, so each seller's token
            // carries their application.
            var token = _Services.GenerateToken(user,AuthConst.TOKEN_SECRET,user.ApplicationConfigId);
    
            // Reusing the loaded row keeps one token per user. Otherwise a UserToken is mapped
            // from the token result and attached to the user, and the same save inserts it.
            if (user.UserToken != null) {
                user.UserToken.AccessToken = token.AccessToken;
                user.UserToken.RefreshToken = token.RefreshToken;
            } else {
                user.UserToken = _mapper.Map<UserToken>(token);
            }
            // The token is stored before the response is built, so the returned token matches the
            // stored one even if later lookups leave parts of the response empty.
            await _context.SaveChangesAsync();

            userDetail.Id = user.Id;
            userDetail.FacebookId = user.FacebookId;
            userDetail.Name = user.Name;
            userDetail.Gender = user.Gender;
            userDetail.DateOfBirth = user.DateOfBirth;
            userDetail.CityId = user.CityId;
            userDetail.TownshipId = user.TownshipId;
            userDetail.Address =  user.Address == null ? "" : user.Address;
            userDetail.RoleId = user.RoleId;
            // Null fields get defaults (empty string, 0, false), so clients don't need null checks
            // for these values.
            userDetail.OccupationId = user.OccupationId == null ? 0 : user.OccupationId;
            // The role name comes from CustomizeRoleId, not RoleId, and becomes an empty string
            // when no CustomizeRole row matches.
            string roleName = _context.CustomizeRole.Where(x => x.Id == user.CustomizeRoleId).Select(x => x.Name).FirstOrDefault();
            userDetail.RoleName = roleName == null ? "" : roleName;
            userDetail.PasswordReset = user.PasswordReset;
            userDetail.IsMemberPointOnly = user.IsMemberPointOnly == null ? false : user.IsMemberPointOnly;
            if (isEmail) {
                userDetail.Email = user.Email;
                userDetail.PhoneNo = "";
            } else {
                userDetail.PhoneNo = user.PhoneNo;
                userDetail.Email = "";
            }

            response.StatusCode = (int)StatusCode.Status200;
            response.Token = token;
            response.User = userDetail;
            response.Message = "Success";

            // SingleOrDefault gives null when the config id matches no row, and throws if more
            // than one row matches. A null ProjectVersion is sent as 0.
            response.Application = _context.ApplicationConfig.Where(x => x.Id == user.ApplicationConfigId).Select((x) => new ApplicationConfigResponse {
                ApplicationCofigId = x.Id,
                Name = x.Name,
                Description = x.Description,
                ApiUrl = x.ApiUrl,
                ApiUrlNew = x.ApiUrlNew,
                ApiUrlMemberpointNew = x.ApiUrlMemberpointNew,
                ApiUrlDeliveryNew = x.ApiUrlDeliveryNew,
                ApiUrlAuthNew = x.ApiUrlAuthNew,
                LogoUrl = x.LogoUrl,
                PrimaryColor = x.PrimaryColor,
                SecondaryColor = x.SecondaryColor,
                AccentColor = x.AccentColor,
                BannerSize = x.MobileBannerSize,
                ADSize = x.MobileADSize,
                WebBannerSize = x.WebBannerSize,
                WebADSize = x.WebADSize,
                ProjectVersion = x.ProjectVersion == null ? 0 : x.ProjectVersion
            }).SingleOrDefault();
            
            // If several settings rows share the config id, the first is used; its flags are
            // copied field by field into a new ApplicationSetting.
            var applicationSetting = _context.ApplicationSetting.Where(x => x.ApplicationCofigId == user.ApplicationConfigId).FirstOrDefault();

            if (applicationSetting != null) {
                response.ApplicationSetting = new ApplicationSetting();
                response.ApplicationSetting.ApplicationCofigId = applicationSetting.ApplicationCofigId;
                response.ApplicationSetting.CategoryLevel = applicationSetting.CategoryLevel;
                response.ApplicationSetting.ColorCatalog = applicationSetting.ColorCatalog;
                response.ApplicationSetting.Delivery = applicationSetting.Delivery;
                response.ApplicationSetting.Phase2 = applicationSetting.Phase2;
                response.ApplicationSetting.Promotion = applicationSetting.Promotion;
                response.ApplicationSetting.IsControlSetting = applicationSetting.IsControlSetting;
                response.ApplicationSetting.IsChargesForExtraWeight = applicationSetting.IsChargesForExtraWeight;
                response.ApplicationSetting.IsMemberpoint = applicationSetting.IsMemberpoint;
                response.ApplicationSetting.PointTypeId = applicationSetting.PointTypeId;
                response.ApplicationSetting.IsShowSoldListCount = applicationSetting.IsShowSoldListCount;
                response.ApplicationSetting.IsShowWishListCount = applicationSetting.IsShowWishListCount;
                response.ApplicationSetting.IsShowBannerSetting = applicationSetting.IsShowBannerSetting;
                response.ApplicationSetting.IsUsedOrderEditor = applicationSetting.IsUsedOrderEditor;
            } else {
                // When there are no settings, an empty object is sent, so ApplicationSetting is
                // never null on success.
                response.ApplicationSetting = new ApplicationSetting();
            }

            // Config 29 gets its own URL, and any other id gets the default. The checks for 45 and
            // 55 below then overwrite that value, so their order doesn't matter because the ids
            // are distinct.
            response.SellerDashboardAPI = user.ApplicationConfigId == 29 ? "https://dashboard.example/dwm/" : "https://dashboard.example/coreshop/";
            if (user.ApplicationConfigId == 45) {
                response.SellerDashboardAPI = "https://dashboard.example/coreshop_v2/";
            }
            if (user.ApplicationConfigId == 55) {
                response.SellerDashboardAPI = "https://demo-dashboard.example/coreshop/";
            }
            
            return response;
        }
    }
}
