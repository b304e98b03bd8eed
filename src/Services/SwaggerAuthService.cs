/*
 * Checks Swagger login credentials by posting the request as JSON to an external auth service,
 * returning its Success flag, or false for any non-success status.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Auth.API.Const;
using Auth.API.Dtos.SwaggerAuthService;
using Auth.API.Interfaces.Services;
using Newtonsoft.Json;


namespace Auth.API.Services
{
    public class SwaggerAuthService : ISwaggerAuthService
    {
        /// <summary>
        /// One static client is reused across all Login calls.
        /// </summary>
        private static HttpClient client = new HttpClient();

        public async Task<bool> Login(LoginRequest req)
        {
            string Json = JsonConvert.SerializeObject(req);

            var dataToSend = new StringContent(Json, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(AuthConst.SWAGGERAUTH_SERVICE_PATH + "Auth/Login/", dataToSend);

            if (response.IsSuccessStatusCode)
            {
                var data = JsonConvert.DeserializeObject<Dtos.SwaggerAuthService.LoginResponse>(await response.Content.ReadAsStringAsync());
                return data.Success;
            }
            else
            {
                // The status code is discarded, so callers see only false.
                return false;
            }
        }
    }
}
