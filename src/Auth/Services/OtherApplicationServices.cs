/*
 * Forwards requests from the auth service to other application APIs over HTTP and turns the
 * replies into result objects. Most calls find the target base address in the ApplicationConfig
 * table by id. The rest use fixed core API addresses from AuthConst. Methods that take a token
 * drop its first seven characters and resend the rest as a Bearer header through
 * SendWithTokenAsync. Request bodies are serialized to JSON with Newtonsoft, and successful bodies
 * are deserialized the same way. A non-success status or a missing config yields null, an empty
 * string, false or a 400 ResponseStatus instead of an exception.
 */
using Auth.API.Const;
using Auth.API.Context;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;
using Auth.API.Interfaces.Services;
using Auth.API.Models;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Auth.Services
{
    public class OtherApplicationServices : IOtherApplicationServices
    {
        private readonly AuthContext _context;
        /// <summary>
        /// This one client is shared by every instance and call. Tokens therefore go on each
        /// HttpRequestMessage instead of DefaultRequestHeaders, where concurrent calls with
        /// different tokens would overwrite each other.
        /// </summary>
        static HttpClient client = new HttpClient();

        public OtherApplicationServices(AuthContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Leaving the using block disposes the request message together with any content passed
        /// in. The response itself is returned undisposed, so the caller can still read its body.
        /// </summary>
        private static async Task<HttpResponseMessage> SendWithTokenAsync(HttpMethod method, string url, string token, HttpContent content = null)
        {
            using (var message = new HttpRequestMessage(method, url))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                message.Content = content;
                return await client.SendAsync(message);
            }
        }
        public async Task<string> GetLastActiveByUserId(int userId, string token, int applicationConfigId)
        {
            // FirstOrDefault yields null both when no row has this id and when the row's ApiUrl is
            // null. The address is joined directly to the route, so it must end with a slash.
            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return string.Empty;
            }

            // Removes the first seven characters, the "Bearer " prefix, so "Bearer abc" becomes
            // "abc". A token shorter than seven characters makes Remove throw
            // ArgumentOutOfRangeException, and each method below that trims the token has the same
            // precondition.
            token = token.Remove(0, 7);

            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Get, ApiUrl + "api/Miscellaneous/GetLastActiveByUserId?userId=" + userId, token);
            if (response.IsSuccessStatusCode)
            {
                var data = await response.Content.ReadAsStringAsync();
                // The body is returned as received, without deserialization.
                return data;
            }
            return string.Empty;
        }

        /// <summary>
        /// Posts to the core API address of the settings, not the app's ApiUrl. Returns null on a non-success
        /// status.
        /// </summary>
        public async Task<List<OrderUserByLastActiveUser>> OrderUserByLastActive(OrderUserByLastActiveRequest req, string token, int applicationConfigId)
        {
            string ApiUrl = AuthConst.CORE_API_PATH;

            token = token.Remove(0, 7);

            var Json = JsonConvert.SerializeObject(req);
            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Post, ApiUrl + "api/Miscellaneous/OrderUserByLastActive", token, dataToSend);

            if (response.IsSuccessStatusCode)
            {
                // A success body that is not valid JSON for this list makes DeserializeObject
                // throw instead of returning null.
                var data = JsonConvert.DeserializeObject<List<OrderUserByLastActiveUser>>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

        public async Task<ResponseStatus> AddOnlineActivitylog(AddOnlineActivitylogRequest req, string token)
        {
            // This call has no config lookup, so it has no missing-config case; only a non-success
            // status produces null.
            string ApiUrl = AuthConst.CORE_API_PATH;

            token = token.Remove(0, 7);

            var Json = JsonConvert.SerializeObject(req);
            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Post, ApiUrl + "api/Miscellaneous/AddOnlineActivitylog", token, dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

        public async Task<List<AuthSetting>> GetAuthSettingListByRoleId(string token, int applicationConfigId)
        {
            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return null;
            }

            token = token.Remove(0, 7);

            // Only the bearer token goes with this request; no role id is placed in the URL.
            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Get, ApiUrl + "api/RoleAuthentication/GetAuthSettingListByRoleId", token);
            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<List<AuthSetting>>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

        public async Task<ResponseStatus> UpdateRoleAuthentication(RoleAuthenticationRequest request, string token, int applicationConfigId)
        {
            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return null;
            }

            token = token.Remove(0, 7);

            var Json = JsonConvert.SerializeObject(request);
            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Post, ApiUrl + "api/RoleAuthentication/UpdateRoleAuthentication/", token, dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

        public async Task<bool> IsAuthorizedUser(string moduleName, string actionName, string token, int applicationConfigId)
        {
            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return false;
            }


            token = token.Remove(0, 7);

            // moduleName and actionName are appended without URL encoding, so they must contain
            // only characters that are valid in a query string.
            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Get, ApiUrl + "api/RoleAuthentication/IsAuthorizedUser?moduleName=" + moduleName + "&actionName=" + actionName, token);
            if (response.IsSuccessStatusCode)
            {
                // The body must be a JSON boolean such as true. Every failure path returns false,
                // so an unreachable or misconfigured API reads as not authorized.
                var data = JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return false;
        }


        /// <summary>
        /// Sends no Authorization header and posts through the shared client directly. A missing
        /// config returns a 400 ResponseStatus while a failed HTTP status returns null, so callers
        /// must handle both.
        /// </summary>
        public async Task<ResponseStatus> CreatePushNotificationToSellers(CreatePushNotificationListRequest req, int applicationConfigId)

        {
            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return new ResponseStatus { StatusCode = 400, Message = "not success" };
            }


            var Json = JsonConvert.SerializeObject(req);
            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(ApiUrl + "api/Miscellaneous/CreatePushNotificationToSellers/", dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

        public async Task<ResponseStatus> CreateUserDeliveryAddress(CreateUserDeliveryAddressRequest req, int applicatinConfigId, string token)
        {
            // The token is trimmed before the config lookup, so a short token throws even when the
            // config id does not exist.
            token = token.Remove(0, 7);

            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicatinConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return new ResponseStatus { StatusCode = 400, Message = "not success" };
            }

            var Json = JsonConvert.SerializeObject(req);
            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await SendWithTokenAsync(HttpMethod.Post, ApiUrl + "api/Order/CreateUserDeliveryAddress/", token, dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }


        /// <summary>
        /// Builds a query string by plain character substitution: {"a":1,"b":"x"} becomes
        /// {"a"=1,"b"="x"}, then "a"=1,"b"="x", then "a"=1&amp;"b"="x", and finally ?a=1&amp;b=x.
        /// This holds only for flat objects. Colons, commas, braces and quotes inside values are
        /// replaced as well, and nothing is URL-encoded.
        /// </summary>
        public string JsonToQuery(string jsonQuery)
        {
            string query = "?";
            query = query + jsonQuery.Replace(":", "=").Replace("{", "").Replace("}", "").Replace(",", "&").Replace("\"", "");
            return query;
        }


        /// <summary>
        /// Works like CreatePushNotificationToSellers but posts to a different route. It likewise
        /// sends no token and gives 400 or null on the two failure paths.
        /// </summary>
        public async Task<ResponseStatus> CreatePushNotification(CreatePushNotificationListRequest req, int applicationConfigId)

        {
            string ApiUrl = _context.ApplicationConfig.Where(x => x.Id == applicationConfigId).Select(x => x.ApiUrl).FirstOrDefault();
            if (ApiUrl == null)
            {
                return new ResponseStatus { StatusCode = 400, Message = "not success" };
            }


            var Json = JsonConvert.SerializeObject(req);
            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(ApiUrl + "api/Miscellaneous/CreatePushNotification/", dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<ResponseStatus>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

        /// <summary>
        /// GetPaymentMethodsForFooter
        /// </summary>
        public async Task<GetpaymentMethodsForFooterResponse> GetPaymentMethodsForFooter(ApplicationRequest request)
        {
            // Uses the V2 core address, and its route begins with a slash, unlike the other calls.
            // No token is sent, and the config id travels only as a query parameter.
            string ApiUrl = AuthConst.CORE_API_V2_PATH;
            HttpResponseMessage response = await client.GetAsync(ApiUrl + "/api/CentralCore/GetPaymentMethodsForFooter?ApplicationConfigId=" + request.ApplicationConfigId);
            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<GetpaymentMethodsForFooterResponse>(await response.Content.ReadAsStringAsync());
                return data;
            }
            return null;
        }

    }
}
