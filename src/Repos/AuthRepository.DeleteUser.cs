/*
 * Repository queries for the auth service: they list occupations, count active buyers and list
 * their registration numbers, soft-delete users, and read or record reasons for deleting accounts.
 * Every method reads through the class's _context and, where it writes, persists with one
 * SaveChangesAsync call per request. GetOccupation reads _httpContextAccessor to choose the text
 * form of the names. The reason methods send failures to _logService and then rethrow them.
 * Deletion never removes rows; it clears IsActive and stamps who changed the user and when.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using AutoMapper;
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
using Auth.API.Interfaces.Services;
using Auth.API.Dtos.LoggerService;

namespace Auth.API.Repos
{
    public partial class AuthRepository : IAuthRepository
    {
        public async Task<List<GetOccupationResponse>> GetOccupation(int applicationConfigId)
        {
            // The flag is read once from the current request before the query, so the projection
            // below uses one fixed value for every row.
            bool isZawgyi = Rabbit.IsZawgyi(_httpContextAccessor);

            // When the flag is set, Name and Description pass through Rabbit.Uni2Zg inside the
            // final projection; otherwise the stored text is returned as is.
            var occupationList = await _context.Occupation.Select(occu=> new GetOccupationResponse{
                Id = occu.Id,
                Name = isZawgyi ? Rabbit.Uni2Zg(occu.Name) : occu.Name,
                Description = isZawgyi ? Rabbit.Uni2Zg(occu.Description) : occu.Description,
                CreatedDate = occu.CreatedDate,
            }).ToListAsync();

            return occupationList;
        }

        public async Task<int> GetMOEBuyerCount(int applicationConfigId){
            // Only active users whose UserTypeId equals the Buyer enum value in the given
            // application config are counted, and CountAsync returns the number without loading
            // the rows.
            return  await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)EnumType.UserType.Buyer && x.IsActive == true)
                                   .CountAsync();
        }

        public async Task<List<GetRegistrationNoResponse>> GetRegistrationNo(int applicationConfigId){
            // Uses the same filter as GetMOEBuyerCount, so the list length matches that count, and
            // each buyer's UniqueId is returned as its RegistrationNo.
            var resp = await _context.User
                        .Where(x => x.ApplicationConfigId == applicationConfigId && x.UserTypeId == (int)EnumType.UserType.Buyer && x.IsActive == true)
                                   .Select(x => new GetRegistrationNoResponse
                                   {
                                       RegistrationNo = x.UniqueId
                                   }).ToListAsync();

            return resp;
        }

        #region DeleteUser
        public async Task<ResponseStatus> DeleteUser(int userId, int applicationConfigId, int currentLoginId)
        {
            // The user must match both the id and the application config; SingleOrDefaultAsync
            // returns null when neither matches and throws if more than one row does.
            var user = await _context.User.Where(x => x.Id == userId && x.ApplicationConfigId == applicationConfigId).SingleOrDefaultAsync();

            var czRole = user == null ? null : _context.CustomizeRole.Where(x => x.Id == user.CustomizeRoleId).FirstOrDefault();
            // The role name is lower-cased so the comparison below matches "Super Admin" in any
            // letter case; a user with no role gets an empty name.
            var customRoleName = czRole == null ? "" : czRole.Name.ToLower();

            // A user whose role exists and is not super admin can be deactivated by any caller.
            // For example, a role named "Super Admin" becomes "super admin", fails this test and
            // falls to the self-deletion branch below.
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
                // Only active reasons are returned, projected to their Id and Text.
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
                // The error is logged with the method name and a 500 status, then rethrown, so
                // callers still receive the exception.
                _logService.Error(logReq, ex);
                throw ex;
            }
        }
        public async Task<GetUserReasonsResponse> GetUserReasons(GetUserDeleteReasonsRequest req){
            try{
                // Include loads each record's ReasonForDeleteUser so that Text can be read after
                // the query; every record is fetched before paging is applied.
                var reasonForDelete = await _context.UserReasonForDelete.Include(x => x.ReasonForDeleteUser).ToListAsync();
                var res = new GetUserReasonsResponse();
                // Count is the total number of records, not the size of the returned page.
                res.Count = reasonForDelete.Count();
                // Pages run newest first by Id. For example, PageNumber 2 with PageSize 10 skips
                // 10 records and takes the next 10.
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
                // Unlike DeleteUser, this lookup matches on the user id alone, with no application
                // config filter.
                var user = await _context.User.Where(x => x.Id == req.UserId).SingleOrDefaultAsync();

                var czRole = user == null ? null : _context.CustomizeRole.Where(x => x.Id == user.CustomizeRoleId).FirstOrDefault();
                var customRoleName = czRole == null ? "" : czRole.Name.ToLower();

                // The role rules match DeleteUser: any caller may deactivate a user whose role is
                // not super admin, and this branch stores no reason record.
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

                    // When users delete themselves, the chosen reason and description are recorded
                    // against their id.
                    var reasonForDelete = new UserReasonForDelete(){
                        ReasonForDeleteUserId = req.ReasonId,
                        Description = req.Description,
                        UserId = user.Id,
                        CreatedBy = currentLoginId,
                        CreatedDateTime = DateTime.Now
                    };     

                    
                    _context.UserReasonForDelete.Add(reasonForDelete);
                    // One SaveChangesAsync commits both the deactivation and the new reason record
                    // together.
                    await _context.SaveChangesAsync();
                    return new ResponseStatus { StatusCode = 200, Message = "Successfully deleted." };
                }
                else{
                    return new ResponseStatus { StatusCode = 400, Message = "no success." };
                }
            } catch(Exception ex) {
                // The incoming request is serialized into the log entry before the exception is
                // rethrown.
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
