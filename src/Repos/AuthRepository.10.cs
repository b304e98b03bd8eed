using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using AutoMapper;
using CyvofenAPI.Model;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Headers;
using Auth.API.Models;
using Auth.API.Context;
using Auth.API.Interfaces.Repos;
using Auth.Dtos.AuthDto;
using Auth.API.Interfaces.Services;
using Auth.API.Dtos.LoggerService;

namespace Auth.API.Repos
{
    public class AuthRepository : IAuthRepository
    {
        private readonly AuthContext _context;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILoggerService _logService;

        public async Task<List<SearchUserByNameResponse>> SearchUserByName(string name, int UserId, int applicationConfigId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var getUserList = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.Id != UserId &&
                          x.Name != null  && x.Name == name)
                                   .Select(x => new SearchUserByNameResponse
                                   {
                                       UserId = x.Id,
                                       UserName = (isZawgyi ? Rabbit.Uni2Zg(x.Name) : x.Name),
                                       IcNo = x.IcNo,
                                       NickName = (x.NickName != null) && (x.NickName != "") ? (isZawgyi ? Rabbit.Uni2Zg(x.NickName) : x.NickName) : "",
                                       RegistrationNo = x.UniqueId,
                                       ProfilePhoto = x.ProfilePhoto != null ? x.ProfilePhoto : (x.Gender == 1) ? "m1.png" : "f1.png",
                                       Gender = x.Gender == 1 ? (isZawgyi ? Rabbit.Uni2Zg("Male") : "Male") : (isZawgyi ? Rabbit.Uni2Zg("Female") : "Female"),

                                       Email = x.Email,
                                       Phone = x.Phone,
                                       IsVerified = x.IsVerified,
                                       IsQRCodeReaded = x.IsQRCodeReaded,
                                       IsShow = (x.GroupMember == null) ? true : x.GroupMember.Where(a => a.UserId == UserId).Count() >= 1 ? false : true,

                                       IsCurrentLoggedIn = (x.Id == UserId) ? true : false,
                                   }).ToListAsync();

            return getUserList;

        }

        public async Task<List<GetMultiUserResponse>> GetMultiUser(string ids, int applicationConfigId, string token, bool isTester, bool isShowAllUser = false)
        {
            var decodedId = ids;
            var splitIds = decodedId.Split(',');

            List<GetMultiUserResponse> users = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer &&
                        (isTester == false ? ((x.ProfilePhotoVM!=null && (x.ProfilePhotoC==null || x.ProfilePhotoC =="") && (x.ProfilePhotoB == null || x.ProfilePhotoB == "")) || (x.ProfilePhotoVM == null && (x.ProfilePhotoC != null && x.ProfilePhotoC != "")) || (x.ProfilePhotoVM == null && (x.ProfilePhotoC == null || x.ProfilePhotoC == "") && (x.ProfilePhotoB != null && x.ProfilePhotoB != ""))) : false) &&
                        (!isShowAllUser ? x.Id.toDecryptInt().In(splitIds.Select(y => y.toDecryptInt()).ToArray()) : true))
                                   .Select(x => new GetMultiUserResponse
                                   {
                                       UserId = x.Id.ToString().EncodeId(),
                                       UserName = x.Name,
                                       NickName = x.NickName != null ? x.NickName : "Unknown",
                                       RegistrationNo = x.UniqueId
                                   }).ToListAsync();


            foreach (var user in users)
            {
                var groupMemberList = await _context.GroupMember.Where(x => x.UserId == user.UserId.toDecryptInt() && x.Group.ApplicationConfigId == applicationConfigId && x.IsPending == false && x.IsCancelled == false).Include(x => x.Group).ToListAsync();

                if(groupMemberList.Count == 0)
                     user.IsCountable = false;
                else
                    user.IsCountable = (groupMemberList.Count == 1 && groupMemberList.Any(x=> x.Group.IsLinked == false)) || groupMemberList.Any(x => x.Group.GroupName == "Linked") == true ? false : true;

            }

            return users;
        }

        public async Task<List<GetMultiUserResponse>> GetMultiUserbyPaging(GetMultiUserRequest request, string token, bool isTester)
        {

            var appConfig = await _context.ApplicationConfig.FirstOrDefaultAsync(x => x.Id == request.ApplicationConfigId);
            int userCurLoginId = Convert.ToInt32(token.DecryptString(appConfig.EncryptKey));
            var userType = await _context.User.FirstOrDefaultAsync(x => x.Id == userCurLoginId && x.ApplicationConfigId == request.ApplicationConfigId);

            bool isSales = userType.UserTypeId == 2;
            bool isBuyer = userType.UserTypeId == 3;

            var decodedId = "";
            if(request.Ids == "")
                decodedId = _context.User.Where(x => x.ApplicationConfigId == request.ApplicationConfigId && x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer && x.IsActive == true).Aggregate("",(current, item) => current + (item.Id + ",")).TrimEnd(',');
            else 
                decodedId = request.Ids;
            
            var splitIds = decodedId.Split(',');

            var users = await _context.User
                        .Where(x => x.ApplicationConfigId == request.ApplicationConfigId && 
                        x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer &&
                        (String.IsNullOrEmpty(request.Search) || x.Name.Contains(request.Search) || (x.UniqueId.Contains(request.Search) && String.IsNullOrEmpty(x.UniqueId) == false) || (x.Phone.Contains(request.Search) && String.IsNullOrEmpty(x.Phone) == false) || (x.NickName.Contains(request.Search) && String.IsNullOrEmpty(x.NickName) == false)) &&
                        (isTester == false ? ((x.ProfilePhotoVM != null && (x.ProfilePhotoC == null || x.ProfilePhotoC == "") && (x.ProfilePhotoB == null || x.ProfilePhotoB == "")) || (x.ProfilePhotoVM == null && (x.ProfilePhotoC != null && x.ProfilePhotoC != "")) || (x.ProfilePhotoVM == null && (x.ProfilePhotoC == null || x.ProfilePhotoC == "") && (x.ProfilePhotoB != null && x.ProfilePhotoB != ""))) : false) &&

                        (request.IsShowAllUser ? true : x.Id.toDecryptInt().In(splitIds.Select(y => y.toDecryptInt()).ToArray()))
                          )
                                   .Select(x => new GetMultiUserResponse
                                   {
                                       UserId = x.Id.ToString().EncodeId(),
                                       UserName = x.Name,
                                       NickName = x.NickName,
                                       RegistrationNo = x.UniqueId,
                                       IsCurrentUser = x.Id == userCurLoginId,
                                   }).ToListAsync();
            
            foreach (var user in users)
            {
                var groupMemberList = new List<GroupMember>();
                if (isBuyer)
                {
                    groupMemberList = await _context.GroupMember.Where(x => x.UserId == user.UserId.toDecryptInt() && x.UserId != userCurLoginId 
                    && x.Group.ApplicationConfigId == request.ApplicationConfigId && x.IsPending == false 
                    && x.IsCancelled == false 
                    && x.Group.IsLinked == true
                    ).ToListAsync();
                }
                else
                    groupMemberList = await _context.GroupMember.Where(x => x.UserId == user.UserId.toDecryptInt() && x.Group.ApplicationConfigId == request.ApplicationConfigId && x.IsPending == false && x.IsCancelled == false && x.Group.IsLinked == true).ToListAsync();
                
                if (groupMemberList.Count == 0)
                    user.IsCountable = false;
                else
                    user.IsCountable = (groupMemberList.Count == 1 && groupMemberList.Any(x => x.Group.IsLinked == false)) ||
                    groupMemberList.Any(x => x.Group.GroupName == "Linked") == true ? false : true;

            }


            return users;
        }

        public async Task<List<GetOccupationResponse>> GetOccupation(int applicationConfigId)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);

            var occupationList = await _context.Occupation.Select(occu=> new GetOccupationResponse{
                Id = occu.Id,
                Name = isZawgyi ? Rabbit.Uni2Zg(occu.Name) : occu.Name,
                Description = isZawgyi ? Rabbit.Uni2Zg(occu.Description) : occu.Description,
                CreatedDate = occu.CreatedDate,
            }).ToListAsync();

            return occupationList;
        }

        public async Task<List<SearchUserResponse>> SearchUser(SearchUserRequest req, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var appConfig = await _context.ApplicationConfig.FirstOrDefaultAsync(x => x.Id == req.ApplicationConfigId);
            int userCurLoginId = Convert.ToInt32(token.DecryptString(appConfig.EncryptKey));

            var users = await _context.GroupMember.Include(y=>y.Group).Include(z=>z.User.Occupation)
                        .Where(x => x.Group.ApplicationConfigId == req.ApplicationConfigId && x.UserId != userCurLoginId 
                        && (req.HasContactedBefore ? x.Group.IsLinked == true : true)
                        && x.Group.IsActive == true
                        )
                                   .Select(x => new SearchUserResponse
                                   {
                                       UserId = x.UserId,
                                       UserName = (isZawgyi ? Rabbit.Uni2Zg(x.User.Name) : x.User.Name),
                                       NickName = x.User.NickName ?? "Unknown",
                                       Email = x.User.Email,
                                       IcNo = x.User.IcNo,
                                       RegistrationNo = x.User.UniqueId,
                                       Phone = x.User.Phone,
                                       Gender = x.User.Gender == 1 ? (isZawgyi ? Rabbit.Uni2Zg("Male") : "Male") : (isZawgyi ? Rabbit.Uni2Zg("Female") : "Female"),
                                       Address = (isZawgyi ? Rabbit.Uni2Zg(x.User.Address) : x.User.Address),
                                       OccupationName = x.User.Occupation != null ? (isZawgyi ? Rabbit.Uni2Zg(x.User.Occupation.Name) : x.User.Occupation.Name) : "",
                                       ProfilePhoto = x.User.ProfilePhoto,
                                   }).Where(x => x.UserName.StartsWith(req.Search) || x.UserName.Contains(req.Search) || x.RegistrationNo.Contains(req.Search) || x.Phone.Contains(req.Search) || x.NickName.Contains(req.Search) || x.IcNo.Contains(req.Search))
                                   .OrderBy(x => x.UserId).ToListAsync();

            return users;
        }

        public async Task<List<GetCurrentUserResponse>> GetCurrentUser(string ids, int applicationConfigId, string token)
        {
            var decodedId = ids.toDecryptInt();

            List<GetCurrentUserResponse> users = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && 
                         x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer &&
                         x.Id== decodedId
                        )
                                   .Select(x => new GetCurrentUserResponse
                                   {
                                       UserId = x.Id.ToString().EncodeId(),
                                       UserName = x.Name,
                                       NickName = x.NickName != null ? x.NickName : "Unknown"
                                   }).ToListAsync();

            return users;
        }

        public async Task<GetMOEUserResponse> GetMOEBuyer(int page, int count, int applicationConfigId, string token)
        {
            var response = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer && x.IsActive == true)
                                   .Select(x => new GetMOEUserResponseData
                                   {
                                       Id = x.Id,
                                       Name = x.Name,
                                       NickName = x.NickName != null ? x.NickName : "Unknown",
                                       RegNo = x.UniqueId
                                   }).Skip((page-1) * count).Take(count).ToListAsync();

            return new GetMOEUserResponse{
                Data = response,
                Success = true,
                Page = page,
                Count = await this.GetMOEBuyerCount(applicationConfigId)
            };
        }

        public async Task<int> GetMOEBuyerCount(int applicationConfigId){
            return  await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer && x.IsActive == true)
                                   .CountAsync();
        }

        public async Task<List<GetRegistrationNoResponse>> GetRegistrationNo(int applicationConfigId){
            var resp = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)UserTypeRaw.UserTypes.Buyer && x.IsActive == true)
                                   .Select(x => new GetRegistrationNoResponse
                                   {
                                       RegistrationNo = x.UniqueId
                                   }).ToListAsync();

            return resp;
        }

        public async Task<List<SearchUserByNameResponse>> SearchUserByRegNo(string RegNo, int applicationConfigId, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var getUserList = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId &&
                          x.Name != null  && x.UniqueId == RegNo)
                                   .Select(x => new SearchUserByNameResponse
                                   {
                                       UserId = x.Id,
                                       UserName = (isZawgyi ? Rabbit.Uni2Zg(x.Name) : x.Name),
                                       IcNo = x.IcNo,
                                       NickName = (x.NickName != null) && (x.NickName != "") ? (isZawgyi ? Rabbit.Uni2Zg(x.NickName) : x.NickName) : "",
                                       RegistrationNo = x.UniqueId,
                                       ProfilePhoto = x.ProfilePhoto != null ? x.ProfilePhoto : (x.Gender == 1) ? "m1.png" : "f1.png",
                                       Gender = x.Gender == 1 ? (isZawgyi ? Rabbit.Uni2Zg("Male") : "Male") : (isZawgyi ? Rabbit.Uni2Zg("Female") : "Female"),

                                       Email = x.Email,
                                       Phone = x.Phone,
                                       IsVerified = x.IsVerified,
                                       IsQRCodeReaded = x.IsQRCodeReaded,
                                       IsShow = true,

                                       IsCurrentLoggedIn = false,
                                   }).ToListAsync();

            return getUserList;

        }

        public async Task<List<SearchUserByNameResponse>> SearchUserByOccupationId(int OccupationId, int applicationConfigId, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var getUserList = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId &&
                          x.Name != null  && x.OccupationId == OccupationId)
                                   .Select(x => new SearchUserByNameResponse
                                   {
                                       UserId = x.Id,
                                       UserName = (isZawgyi ? Rabbit.Uni2Zg(x.Name) : x.Name),
                                       IcNo = x.IcNo,
                                       NickName = (x.NickName != null) && (x.NickName != "") ? (isZawgyi ? Rabbit.Uni2Zg(x.NickName) : x.NickName) : "",
                                       RegistrationNo = x.UniqueId,
                                       ProfilePhoto = x.ProfilePhoto != null ? x.ProfilePhoto : (x.Gender == 1) ? "m1.png" : "f1.png",
                                       Gender = x.Gender == 1 ? (isZawgyi ? Rabbit.Uni2Zg("Male") : "Male") : (isZawgyi ? Rabbit.Uni2Zg("Female") : "Female"),

                                       Email = x.Email,
                                       Phone = x.Phone,
                                       IsVerified = x.IsVerified,
                                       IsQRCodeReaded = x.IsQRCodeReaded,
                                       IsShow = true,

                                       IsCurrentLoggedIn = false,
                                   }).ToListAsync();

            return getUserList;

        }

        public async Task<List<SearchUserResponse>> SearchUserByFieldName(SearchUserByFieldNameRequest req, string token)
        {
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);
            var users = await _context.GroupMember.Include(y=>y.Group).Include(z=>z.User.Occupation)
                        .Where(x => x.Group.ApplicationConfigId == req.ApplicationConfigId 
                        && (req.FilterUserByName ? x.User.Name.Contains(req.Search) : true)
                        && (req.FilterUserByNric ? x.User.IcNo.Contains(req.Search) : true)
                        && (req.FilterUserByHpNo ? x.User.Phone.Contains(req.Search) : true)
                        && (req.FilterUserByRegNo ? x.User.UniqueId.Contains(req.Search) : true)
                        && (req.FilterUserByEmail ? x.User.Email.Contains(req.Search) : true)
                        && (req.FilterUserByOccuId ? x.User.OccupationId == Int32.Parse(req.Search) : true)
                        )
                                   .Select(x => new SearchUserResponse
                                   {
                                       UserId = x.UserId,
                                       UserName = (isZawgyi ? Rabbit.Uni2Zg(x.User.Name) : x.User.Name),
                                       NickName = x.User.NickName ?? "Unknown",
                                       Email = x.User.Email,
                                       IcNo = x.User.IcNo,
                                       RegistrationNo = x.User.UniqueId,
                                       Phone = x.User.Phone,
                                       Gender = x.User.Gender == 1 ? (isZawgyi ? Rabbit.Uni2Zg("Male") : "Male") : (isZawgyi ? Rabbit.Uni2Zg("Female") : "Female"),
                                       Address = (isZawgyi ? Rabbit.Uni2Zg(x.User.Address) : x.User.Address),
                                       OccupationName = x.User.Occupation != null ? (isZawgyi ? Rabbit.Uni2Zg(x.User.Occupation.Name) : x.User.Occupation.Name) : "",
                                       ProfilePhoto = x.User.ProfilePhoto,
                                   })
                                   .OrderBy(x => x.UserId).ToListAsync();

            return users;
        }

        #region DeleteUser
        public async Task<ResponseStatus> DeleteUser(int userId, int applicationConfigId, int currentLoginId)
        {
            var user = await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId).SingleOrDefaultAsync();

            var czRole = user == null ? null : _context.CustomizeRole.Where(x => x.Id == user.CustomizeRoleId).FirstOrDefault();
            var customRoleName = czRole == null ? "" : czRole.Name.ToLower();

            if (user != null && (customRoleName !="" && customRoleName !="super admin"))
            {
                user.IsActive = false;
                user.UpdatedDate = DateTime.Now;
                user.UpdatedBy = currentLoginId;

                await _context.SaveChangesAsync();
                return new ResponseStatus { StatusCode = 200, Message = "Successfully deleted." };
            }
            else if (user != null && user.Id == currentLoginId)
            {
                user.IsActive = false;
                user.UpdatedDate = DateTime.Now;
                user.UpdatedBy = currentLoginId;

                await _context.SaveChangesAsync();
                return new ResponseStatus { StatusCode = 200, Message = "Successfully deleted." };
            }
            else{
                return new ResponseStatus { StatusCode = 400, Message = "no success." };
            }
        }

        public async Task<List<GetReasonsForDeleteUserResponse>> GetReasonsForDeleteUser(){
            try{
                var res = await _context.ReasonForDeleteUser.Where(x => x.IsActive == true).Select(x => new GetReasonsForDeleteUserResponse{
                    
                    Id = x.Id,
                    Text = x.Text,

                }).ToListAsync();

                return res;
            } catch(Exception ex) {
                string jsonReq = JsonConvert.SerializeObject("");
                InfoRequest logReq = new InfoRequest() { 
                    Description = $"Error occurred processing GetReasonsForDeleteUserResponse at {DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss")}",
                    RequestJson = jsonReq, PlatForm = "1", MethodName = "GetReasonsForDeleteUserResponse", Status = "fail", ActionName = "GetReasonsForDeleteUserResponse", 
                    StatusCode = ((int)HttpStatusCode.InternalServerError).ToString(), IsNeedPushNotiSent = false, AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                throw ex;
            }
        }
        public async Task<GetUserReasonsResponse> GetUserReasons(GetUserDeleteReasonsRequest req){
            try{
                var reasonForDelete = await _context.UserReasonForDelete.Include(x => x.ReasonForDeleteUser).ToListAsync();
                var res = new GetUserReasonsResponse();
                res.Count = reasonForDelete.Count();
                res.Items = reasonForDelete.OrderByDescending(x => x.Id).Skip((req.PageNumber -1) * req.PageSize).Take(req.PageSize).Select(x => new GetUserReasonsResponseItem(){
                    Id = x.Id,
                    UserId = x.UserId,
                    Text = x.ReasonForDeleteUser.Text
                }).ToList();

                return res;

            } catch(Exception ex) {
                string jsonReq = JsonConvert.SerializeObject("");
                InfoRequest logReq = new InfoRequest() { 
                    Description = $"Error occurred processing GetReasonsForDeleteUserResponse at {DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss")}",
                    RequestJson = jsonReq, PlatForm = "1", MethodName = "GetReasonsForDeleteUserResponse", Status = "fail", ActionName = "GetReasonsForDeleteUserResponse", 
                    StatusCode = ((int)HttpStatusCode.InternalServerError).ToString(), IsNeedPushNotiSent = false, AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                throw ex;
            }
        } 
        public async Task<ResponseStatus> DeleteUserWithReason(DeleteUserRequest req, int currentLoginId)
        {
            try{
                var user = await _context.User.Where(x => x.Id == req.UserId).SingleOrDefaultAsync();

                var czRole = user == null ? null : _context.CustomizeRole.Where(x => x.Id == user.CustomizeRoleId).FirstOrDefault();
                var customRoleName = czRole == null ? "" : czRole.Name.ToLower();

                if (user != null && (customRoleName !="" && customRoleName !="super admin")){
                    user.IsActive = false;
                    user.UpdatedDate = DateTime.Now;
                    user.UpdatedBy = currentLoginId;

                    await _context.SaveChangesAsync();
                    return new ResponseStatus { StatusCode = 200, Message = "Successfully deleted." };
                }
                else if (user != null && user.Id == currentLoginId)
                {
                    user.IsActive = false;
                    user.UpdatedDate = DateTime.Now;
                    user.UpdatedBy = currentLoginId;

                    var reasonForDelete = new UserReasonForDelete(){
                        ReasonForDeleteUserId = req.ReasonId,
                        Description = req.Description,
                        UserId = user.Id,
                        CreatedBy = currentLoginId,
                        CreatedDateTime = DateTime.Now
                    };     

                    
                    _context.UserReasonForDelete.Add(reasonForDelete);
                    await _context.SaveChangesAsync();
                    return new ResponseStatus { StatusCode = 200, Message = "Successfully deleted." };
                }
                else{
                    return new ResponseStatus { StatusCode = 400, Message = "no success." };
                }
            } catch(Exception ex) {
                string jsonReq = JsonConvert.SerializeObject(req);
                InfoRequest logReq = new InfoRequest() { 
                    Description = $"Error occurred processing DeleteUserWithReson at {DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss")}",
                    RequestJson = jsonReq, PlatForm = "1", MethodName = "DeleteUserWithReson", Status = "fail", ActionName = "DeleteUserWithReson", 
                    StatusCode = ((int)HttpStatusCode.InternalServerError).ToString(), IsNeedPushNotiSent = false, AdditionalReqJson = ""
                };
                _logService.Error(logReq, ex);
                throw ex;
            }
        }
        #endregion
    }
}
