using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Reflection;
using Newtonsoft.Json;
using Auth.API.Dtos;
using Auth.API.Dtos.MembershipDto;
using Auth.API.Interfaces.Services;
using Auth.API.Const;
using Microsoft.Extensions.Configuration;
using log4net;

using RestSharp;
using ResponseStatus = Auth.API.Dtos.ResponseStatus;


namespace Auth.API.Services
{
    /// <summary>
    /// Reads point and unit-type data from the membership points service through one shared static
    /// HttpClient.
    /// </summary>
    public class MemberPointServices : IMemberPointServices
    {
        private static HttpClient client = new HttpClient();
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Action user has own point
        /// </summary>
        /// <param name="request" >userId requested<param>
        /// <param name="token" >token requested<param>
        /// <param name="applicationConfigId" >applicationConfigId requested<param>
        /// <returns>userPointResponse</returns>
        public async Task<GetMyOwnPointResponse> GetMyOwnPoint(GetMyOwnPointRequest request, string token, int applicationConfigId)
        {
            // 1 defaultValue
            var data = new GetMyOwnPointResponse
            {
                UserId = request.UserId,
                TotalPoint = 0
            };

            // Drops the first seven characters, which matches the length of a "Bearer " prefix; a
            // token shorter than seven characters throws here.
            token = token.Remove(0, 7);
            // Sets the header on this message only, so concurrent callers of the shared client
            // never see each other's token.
            using var message = new HttpRequestMessage(HttpMethod.Get, AuthConst.MEMBERPOINT_SERVICE_PATH + "GetMyOwnPoint/?userId=" + request.UserId.ToString() +
                                                                                                        "&applicationConfigId=" + applicationConfigId.ToString());
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await client.SendAsync(message);
            if (response.IsSuccessStatusCode)
            {
                var res = JsonConvert.DeserializeObject<GetMyOwnPointResponse>(await response.Content.ReadAsStringAsync());
                // A body of "null" leaves the default response with TotalPoint 0 and the requested
                // UserId.
                if(res != null)
                {
                 data = res;
                }
                return data;
            }
            else
            {
                // A failed call is not an error to the caller; it still gets the zero-point
                // default.
                return data;
            }
        }

        /// <summary>
        /// Action sets config level to new member
        /// </summary>
        /// <param name="UserId" >userId requested<param>
        /// <param name="token" >token requested<param>
        /// <param name="applicationConfigId" >applicationConfigId requested<param>
        /// <returns>ResponseStatus<returns>
        public async Task<ResponseStatus> SetConfigLevelToNewMember(int UserId, string token, int applicationConfigId)
        {
             // Unlike GetMyOwnPoint, the token is used as given, so it must already lack the
             // "Bearer " prefix.
             try 
             {
                using var message = new HttpRequestMessage(HttpMethod.Get, AuthConst.MEMBERPOINT_SERVICE_PATH + "SetConfigLevelToNewMember?UserId=" + UserId.ToString() +
                                                                                                            "&appConfigId=" + applicationConfigId.ToString());
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.SendAsync(message);
                if (response.IsSuccessStatusCode)
                {
                    var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                    return data;
                }
             }
             catch(Exception ex)
             {
                 log.Info(ex.Message);
             }

            // Reached both for a non-success status and for any exception; both become StatusCode
            // 404.
            return new ResponseStatus { StatusCode = 404 };
            
        }

        /// <summary>
        /// Action gets unit type by application config id
        /// </summary>
        /// <param name="ApplicationConfigId" >applicationConfigId requested<param>
        /// <returns>GetUnitTypeByIdResponse</returns>
        public async Task<GetUnitTypeByIdResponse> GetUnitTypeById(int ApplicationConfigId)
        {
            // No Authorization is sent; the service answers unit types without one.
            var response = await client.GetAsync(AuthConst.MEMBERPOINT_SERVICE_PATH + "GetUnitTypeById?ApplicationConfigId=" + ApplicationConfigId.ToString());
            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<GetUnitTypeByIdResponse>(await response.Content.ReadAsStringAsync());
                return data;
            }
            else
            {
                // On failure an empty response object is returned instead of null.
                return new GetUnitTypeByIdResponse();
            }
        }
    }
}
