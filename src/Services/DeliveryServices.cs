using System.Reflection;
using System.Threading.Tasks;
using Auth.API.Const;
using Auth.API.Dtos.DeliveryDtos;
using Auth.API.Interfaces.Services;
using log4net;
using Newtonsoft.Json;
using RestSharp;

namespace Auth.API.Services
{
    /// <summary>
    /// Reads city and township names from the delivery service at AuthConst.DELIVERY_SERVICE_PATH.
    /// Each call posts a CityTownshipRequest and reads a CityTownshipResponse; the caller's
    /// Authorization header value ("Bearer ...") is passed on as it is.
    /// </summary>
    public class DeliveryServices : IDeliveryServices
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Action gets the city name of a city id
        /// </summary>
        /// <returns>the name, or an empty string when the id is unknown or the call fails</returns>
        public Task<string> GetCityName(string token, int cityId)
        {
            var data = Post("GetCityName", new CityTownshipRequest { CityId = cityId }, token);
            return Task.FromResult(data?.CityName ?? string.Empty);
        }

        /// <summary>
        /// Action gets the township name of a township id
        /// </summary>
        /// <returns>the name, or an empty string when the id is unknown or the call fails</returns>
        public Task<string> GetTownshipName(string token, int townshipId)
        {
            var data = Post("GetTownshipName", new CityTownshipRequest { TownshipId = townshipId }, token);
            return Task.FromResult(data?.TownshipName ?? string.Empty);
        }

        /// <summary>
        /// Action checks that the township lies in the city
        /// </summary>
        /// <returns>false when they do not match, and also when the call fails</returns>
        public Task<bool> IsCityMatchTownship(int cityId, int townshipId, string token)
        {
            var data = Post("IsCityMatchTownship", new CityTownshipRequest { CityId = cityId, TownshipId = townshipId }, token);
            return Task.FromResult(data != null && data.IsMatch);
        }

        /// <summary>
        /// Posts the request to one action of the service; null for any non-success status, a
        /// failed connection or a body that is not a response.
        /// </summary>
        private static CityTownshipResponse Post(string action, CityTownshipRequest body, string token)
        {
            var client = new RestClient(AuthConst.DELIVERY_SERVICE_PATH + action);
            var request = new RestRequest(Method.POST);
            if (!string.IsNullOrEmpty(token))
            {
                request.AddHeader("Authorization", token);
            }
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            var response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                log.Info($"Delivery service {action} => {(int)response.StatusCode} {response.ErrorMessage}");
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<CityTownshipResponse>(response.Content);
            }
            catch (JsonException ex)
            {
                log.Info(ex.Message);
                return null;
            }
        }
    }
}
