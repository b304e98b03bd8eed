/*
 * Manages customized roles, three per-application feature flags and a few account edits, all
 * through the shared _context. Roles are soft-deleted rather than removed, and deleting one
 * detaches its users and then calls _otherAppServices.UpdateRoleAuthentication with the caller's
 * token. The member-point, wish-list and sold-count flags are read from and written to the
 * ApplicationConfig row whose Id is the application id. The role and flag-setter methods catch
 * exceptions, log them through log and return a 500 status or null. ResetCodeSentLimit,
 * GetSendingCodeLimitation and UpdatePhoneNumber rethrow instead, and the flag getters have no
 * handler.
 */
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Helpers;
using Auth.API.Interfaces.Repos;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using log4net;

using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AuthDto = Auth.API.Dtos.AuthDto;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        /// <summary>
        /// Soft-deletes the role, clears it from the application's users, then reports the role id
        /// to the other application service. It returns 200 once these steps finish without
        /// throwing.
        /// </summary>
        public async Task<ResponseStatus> DeleteRole(Dtos.AuthDto.DeleteRoleRequest request, int currentLoginId, string token)
        {
            try
            {
                // The IsDeleted and ApplicationConfigId filters mean a role that is already
                // deleted, or belongs to another application, is not found and is left unchanged.
                // The user and service steps below still run in that case.
                CustomizeRole objRole = await _context.CustomizeRole.Where(w => w.Id == request.RoleId && w.IsDeleted == false && w.ApplicationConfigId == request.ApplicationConfigId).FirstOrDefaultAsync();
                if (objRole != null)
                {
                    objRole.IsDeleted = true;
                    objRole.UpdatedDate = DateTime.Now;
                    objRole.UpdatedBy = currentLoginId;
                    await _context.SaveChangesAsync();
                }
                // This query does not filter on IsActive, so inactive users lose the role too. It
                // runs even when objRole was null.
                var userList = await _context.User.Where(w => w.CustomizeRoleId == request.RoleId && w.ApplicationConfigId == request.ApplicationConfigId).ToListAsync();
                if (userList != null && userList.Count > 0)
                {
                    // Each change is made on a tracked entity, so the single SaveChangesAsync
                    // after the loop writes every user at once.
                    foreach (var item in userList)
                    {
                        item.CustomizeRoleId = null;
                        item.UpdatedDate = DateTime.Now;
                        item.UpdatedBy = currentLoginId;
                    }
                    await _context.SaveChangesAsync();
                }
                // The outgoing request carries only the role id. The application id and the
                // caller's token go to the call as separate arguments.
                Dtos.AuthDto.RoleAuthenticationRequest roleAuthRequest = new Dtos.AuthDto.RoleAuthenticationRequest
                {
                    RoleId = request.RoleId
                };

                Dtos.ResponseStatus updateRoleAuthResponse = await _otherAppServices.UpdateRoleAuthentication(roleAuthRequest, token, request.ApplicationConfigId);
                return new ResponseStatus
                {
                    StatusCode = 200,
                    Message = "Success"
                };
            }
            catch (Exception e)
            {
                // Changes already written by earlier SaveChangesAsync calls stay saved when a
                // later step throws.
                log.Error(e.Message, e);
                return new ResponseStatus
                {
                    StatusCode = 500,
                    Message = "Fail"
                };
            }
        }

        /// <summary>
        /// Returns the application's live roles as id and name pairs, sorted by name. No match
        /// gives an empty list, and an exception gives null.
        /// </summary>
        public async Task<List<Dtos.AuthDto.GetRoleResponse>> GetRole(int applicationConfigId)
        {
            try
            {
                List<Dtos.AuthDto.GetRoleResponse> objResponse = await _context.CustomizeRole
                                                                                        .Where(w => w.IsDeleted == false && w.ApplicationConfigId == applicationConfigId)
                                                                                        .Select(s => new Dtos.AuthDto.GetRoleResponse
                                                                                        {
                                                                                            Id = s.Id,
                                                                                            Name = s.Name
                                                                                        }).OrderBy(o => o.Name)
                                                                                        .ToListAsync();
                return objResponse;
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Builds one entry per live role, holding the count of active users in the application who
        /// have that role and their details from GetUserInfo, called once per user. For example,
        /// role A with two active users and role B with none gives TotalUserCount 2, and B's
        /// UserInfoList stays null. With no roles, RoleList stays null and TotalUserCount keeps its
        /// default. Roles come back in query order, not sorted as in GetRole.
        /// </summary>
        public async Task<Dtos.AuthDto.GetRoleWithUserCountResponse> GetRoleWithUserCount(int applicationConfigId, string token)
        {
            try
            {
                Dtos.AuthDto.GetRoleWithUserCountResponse objResponse = new Dtos.AuthDto.GetRoleWithUserCountResponse();
                List<CustomizeRole> objRoleList = await _context.CustomizeRole.Where(w => w.IsDeleted == false && w.ApplicationConfigId == applicationConfigId).ToListAsync();
                if (objRoleList != null && objRoleList.Count > 0)
                {
                    objResponse.RoleList = new List<Dtos.AuthDto.RoleList>();
                    foreach (var item in objRoleList)
                    {
                        Dtos.AuthDto.RoleList objRole = new Dtos.AuthDto.RoleList();
                        objRole.Id = item.Id;
                        objRole.Name = item.Name;
                        // Only IsActive users are counted, which differs from DeleteRole, where
                        // every user is detached.
                        List<User> objUserList = await _context.User.Where(w => w.CustomizeRoleId == item.Id && w.ApplicationConfigId == applicationConfigId && w.IsActive == true).ToListAsync();
                        objRole.UserCount = objUserList.Count;
                        if (objRole.UserCount > 0)
                        {
                            objRole.UserInfoList = new List<Dtos.AuthDto.GetUserInfoResponse>();
                            foreach (User user in objUserList)
                            {
                                Dtos.AuthDto.GetUserInfoResponse objUserInfo = await GetUserInfo(user.Id, applicationConfigId, token);
                                objRole.UserInfoList.Add(objUserInfo);
                            }
                        }
                        objResponse.RoleList.Add(objRole);
                    }
                    // The total is the sum of the per-role active counts.
                    if (objResponse.RoleList != null && objResponse.RoleList.Count > 0)
                        objResponse.TotalUserCount = objResponse.RoleList.Sum(s => s.UserCount);
                }
                return objResponse;
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// An id of 0, or an id with no ApplicationConfig row, returns a response with default
        /// fields rather than null. SingleOrDefaultAsync throws if more than one row has the Id,
        /// and nothing here catches it.
        /// </summary>
        public async Task<Dtos.AuthDto.GetSettingResponse> GetMemberPointSetting(int applicationConfigId)
        {
            Dtos.AuthDto.GetSettingResponse response = new Dtos.AuthDto.GetSettingResponse();
            if (applicationConfigId != 0)
            {
                ApplicationConfig appConfig = await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).SingleOrDefaultAsync();
                if (appConfig != null)
                {
                    response.ApplicationName = appConfig.Name;
                   response.Isbool = appConfig.IsMemberpoint;
                }
            }
            return response;
        }

        /// <summary>
        /// Sets IsMemberpoint on the ApplicationConfig row and, when one exists, on the matching
        /// ApplicationSetting row. Each row is saved with its own SaveChangesAsync.
        /// </summary>
        public async Task<Dtos.ResponseStatus> SetMemberPointSetting(int applicationConfigId, Boolean IsMemberpoint, int currentLoginId)
        {
            try
            {
                ApplicationConfig appConfig = await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).SingleOrDefaultAsync();
                // The setting row is loaded before the config is checked for existence. More than
                // one setting row for the id makes SingleOrDefaultAsync throw, and that ends in
                // the 500 branch.
                ApplicationSetting appsetting = await _context.ApplicationSetting.Where(x => x.ApplicationCofigId ==applicationConfigId).SingleOrDefaultAsync();
                if (appConfig!= null)
                {
                    appConfig.IsMemberpoint = IsMemberpoint;
                    await _context.SaveChangesAsync();

                    if (appsetting != null)
                    {
                        appsetting.IsMemberpoint = IsMemberpoint;
                        await _context.SaveChangesAsync();
                    }
                    return new Dtos.ResponseStatus()
                    {
                        StatusCode = 200,
                        Message = "Success"
                    };
                }
                // This is reached only when no ApplicationConfig has the id. Nothing is written in
                // that case.
                return new Dtos.ResponseStatus()
                {
                    StatusCode = 400,
                    Message = "There is no Application with this Id. "
                };
            }
            catch (System.Exception e)
            {
                log.Error(e.Message, e);
                return new Dtos.ResponseStatus()
                {
                    StatusCode = 500,
                    Message = "Fail"
                };
            }
        }

        /// <summary>
        /// Works like GetMemberPointSetting but reports IsWishList in Isbool.
        /// </summary>
        public async Task<Dtos.AuthDto.GetSettingResponse> GetWishListCountSetting(int applicationConfigId)
        {
            Dtos.AuthDto.GetSettingResponse response = new Dtos.AuthDto.GetSettingResponse();
            if (applicationConfigId != 0)
            {
                ApplicationConfig appConfig = await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).SingleOrDefaultAsync();
                if (appConfig != null)
                {
                    response.ApplicationName = appConfig.Name;
                    response.Isbool = appConfig.IsWishList;
                }
            }
            return response;
        }

        /// <summary>
        /// Updates only ApplicationConfig.IsWishList. It returns 400 when the application does not
        /// exist and 500 on an exception.
        /// </summary>
        public async Task<Dtos.ResponseStatus> SetWishListCountSetting(int applicationConfigId, Boolean IsWishListCount, int currentLoginId)
        {
            try
            {
                ApplicationConfig appConfig = await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).SingleOrDefaultAsync();
                if (appConfig != null)
                {
                    appConfig.IsWishList = IsWishListCount;
                    await _context.SaveChangesAsync();
                    return new Dtos.ResponseStatus()
                    {
                        StatusCode = 200,
                        Message = "Success"
                    };
                }
                return new Dtos.ResponseStatus()
                {
                    StatusCode = 400,
                    Message = "There is no Application with this Id. "
                };
            }
            catch (System.Exception e)
            {
                log.Error(e.Message, e);
                return new Dtos.ResponseStatus()
                {
                    StatusCode = 500,
                    Message = "Fail"
                };
            }
        }

        /// <summary>
        /// Works like GetMemberPointSetting but reports IsSoldCount in Isbool.
        /// </summary>
        public async Task<Dtos.AuthDto.GetSettingResponse> GetSoldCountSetting(int applicationConfigId)
        {
            Dtos.AuthDto.GetSettingResponse response = new Dtos.AuthDto.GetSettingResponse();
            if (applicationConfigId != 0)
            {
                ApplicationConfig appConfig = await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).SingleOrDefaultAsync();
                if (appConfig != null)
                {
                    response.ApplicationName = appConfig.Name;
                    response.Isbool = appConfig.IsSoldCount;
                }
            }

            return response;
        }

        /// <summary>
        /// Updates only ApplicationConfig.IsSoldCount, with the same 200, 400 and 500 outcomes as
        /// the other setters.
        /// </summary>
        public async Task<ResponseStatus> SetSoldCountSetting(int applicationConfigId, Boolean IsSoldCount, int currentLoginId)
        {
            try
            {
                ApplicationConfig appConfig = await _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).SingleOrDefaultAsync();
                if (appConfig != null)
                {
                    appConfig.IsSoldCount = IsSoldCount;
                    await _context.SaveChangesAsync();
                    return new Dtos.ResponseStatus()
                    {
                        StatusCode = 200,
                        Message = "Success"
                    };
                }
                return new Dtos.ResponseStatus()
                {
                    StatusCode = 400,
                    Message = "There is no Application with this Id. "
                };
            }
            catch (System.Exception e)
            {
                log.Error(e.Message, e);
                return new Dtos.ResponseStatus()
                {
                    StatusCode = 500,
                    Message = "Fail"
                };
            }
        }

        /// <summary>
        /// Sets a new date of birth for the user matched by both id and application. The user
        /// lookup is outside the try, so a query exception reaches the caller, while a failed save
        /// returns 500 with the exception's message.
        /// </summary>
        public async Task<ResponseStatus> ChangeDateOfBirth(AuthDto.ChangeDateOfBirthRequest request, int userId,string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            // This default is overwritten on every return path below.
            ResponseStatus response = new ResponseStatus() { StatusCode = 200, Message = "Success" };



            User user = await _context.User.Where(x => x.Id == userId &&
            x.ApplicationConfigId == request.ApplicationConfigId).FirstOrDefaultAsync();

            // A user who is missing, or who belongs to a different application, gets 401.
            if (user == null)
            {
                response.StatusCode = 401;
                response.Message = "Invalid email or phone no.";
                return response;
            }

            user.UpdatedDate = DateTime.Now;
            user.DateOfBirth = request.DateOfBirth;

            // Saving a date of birth also reactivates an inactive user.
            if (!user.IsActive)
            {
                user.IsActive = true;
            }

            try
            {
                await _context.SaveChangesAsync();
                response.StatusCode = 200;
                // The success text is a fixed Unicode string. The next line converts it with
                // Rabbit.Uni2Zg when Rabbit.IsZawgyi reports true for the current request.
                response.Message = "မွေးနေ့အသစ် အောင်မြင်စွာ ပြောင်းပြီးပါပြီ။";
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
        /// Soft-deletes the user's verification codes that were created on today's local date and
        /// are not already deleted. Codes match by UserId and date only, not by application, so a
        /// code from yesterday at 23:59 is kept and one from today at 00:01 is deleted.
        /// </summary>
        public async Task<ResponseStatus> ResetCodeSentLimit(AuthDto.ResetCodeSentLimit req, int applicationConfigId, int currentLoginId)
        {
            try
            {
                DateTime now = DateTime.Now;
                // now is captured once, so all rows are compared against the same date. The query
                // uses the synchronous ToList.
                List<UserVerificationCode> userCodeList = _context.UserVerificationCode.Where(x => x.UserId == req.UserId && x.CreatedDate.Date == now.Date && x.IsDeleted != true).ToList();

                foreach (UserVerificationCode code in userCodeList)
                {
                    code.IsDeleted = true;
                    code.UpdatedBy = currentLoginId;
                    code.UpdatedDate = DateTime.Now;
                }
                // This runs even when the list is empty, and it still returns 200.
                await _context.SaveChangesAsync();
                return new ResponseStatus() { StatusCode = 200, Message = "Success" };
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Returns the first active verification-code config for the application, copied field by
        /// field. It returns null when none is active.
        /// </summary>
        public async Task<AuthDto.GetSendingCodeLimitationResponse> GetSendingCodeLimitation(AuthDto.GetSendingCodeLimitationRequest req)
        {
            try
            {
                Config_VerificationCode config = await _context.Config_VerificationCode.Where(x => x.ApplicationConfigId == req.ApplicatinConfigId && x.IsActive == true).FirstOrDefaultAsync();
                if (config == null)
                {
                    return null;
                }

                AuthDto.GetSendingCodeLimitationResponse res = new AuthDto.GetSendingCodeLimitationResponse()
                {
                    Id=config.Id,
                    ApplicationConfigId=config.ApplicationConfigId,
                    DuationMinute=config.DuationMinute,
                    IsActive=config.IsActive,
                    LimitPerDay=config.LimitPerDay
                };

                return res;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<ResponseStatus> UpdatePhoneNumber(AuthDto.UpdatePhoneNumberRequest req, int currentUserId, int applicatinConfigId)
        {
            try
            {

                bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);

                // The user is loaded by id alone, without applicatinConfigId.
                User user = _context.User.Where(x => x.Id == currentUserId).SingleOrDefault();
                bool digitsOnly = req.EmailOrPhoneNo.All(char.IsDigit);
                if (digitsOnly)
                {
                    // The duplicate check excludes the user's own row and counts only active users
                    // in the same application.
                    bool isDuplicate = _context.User.Any(x => x.Id != user.Id && x.PhoneNo == req.EmailOrPhoneNo && x.ApplicationConfigId == applicatinConfigId && x.IsActive == true);
                    if (isDuplicate)
                    {
                        string msg = "";
                        // The message is picked by req.Language. Any other language value leaves
                        // msg as an empty string, and the 400 is still returned.
                        if (req.Language == (int)MultilingualConst.ENGLISH)
                        {
                            msg = "This phone number already have an account. Please enter new number.";
                        }
                        else if (req.Language == (int)MultilingualConst.MYANMAR)
                        {
                            msg = "ယခု ဖုန်းနံပါတ်ဖြင့် အခြားအကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ အခြားဖုန်းနံပါတ် ထည့်ပါ။\r\n \r\n သင်ထည့်သွင်းထားသော ဖုန်းနံပါတ်ဖြင့် အကောင့်ဖွင့်ထားပြီးပါပြီ။ ကျေးဇူးပြု၍ အခြားဖုန်းနံပါတ် ထည့်ပါ";
                        }
                        else if (req.Language == (int)MultilingualConst.CHINESE)
                        {
                            msg = "此电话号码已有帐户。请输入新号码";
                        }
                        // The Zawgyi conversion is applied to whichever language message was
                        // picked.
                        msg = isZawgyi ? Rabbit.Uni2Zg(msg) : msg;
                        return new ResponseStatus { StatusCode=400, Message=msg};
                    }

                    user.PhoneNo = req.EmailOrPhoneNo;
                    user.UpdatedBy = currentUserId;
                    user.UpdatedDate = DateTime.Now;
                    await _context.SaveChangesAsync();
                }
                else
                {
                    // The email path uses the same duplicate rule as the phone path, applied to
                    // Email.
                    bool isDuplicate = _context.User.Any(x => x.Id != user.Id && x.Email == req.EmailOrPhoneNo && x.ApplicationConfigId == applicatinConfigId && x.IsActive == true);
                    if (isDuplicate)
                    {
                        // Unlike the phone path, this message is fixed and not localized.
                        return new ResponseStatus() { StatusCode = 400, Message = "duplicate email." };
                    }

                    user.Email = req.EmailOrPhoneNo;
                    user.UpdatedBy = currentUserId;
                    user.UpdatedDate = DateTime.Now;
                    await _context.SaveChangesAsync();

                }

                // PhoneNo is taken from the user after the update, so on the email path the
                // existing phone number is recorded. IsVerified comes from
                // _Services.GetAutoVerifyStatus for the application.
                UserPhoneVerify userPhoneVerify = new UserPhoneVerify()
                {
                    UserId = user.Id,
                    IsVerified = _Services.GetAutoVerifyStatus(applicatinConfigId),
                    PhoneNo = user.PhoneNo,
                    CreatedBy = user.Id,
                    CreatedDate = DateTime.Now
                };

                // This is a separate SaveChangesAsync, so the phone or email change is already
                // saved if this insert fails.
                _context.UserPhoneVerify.Add(userPhoneVerify);
                await _context.SaveChangesAsync();


                return new ResponseStatus() { StatusCode = 200, Message = "success" };
            }
            catch (Exception ex)
            {

                // The exception is rethrown to the caller without being logged here.
                throw ex;
            }
        }        
    }
}
