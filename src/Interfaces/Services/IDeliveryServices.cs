using System.Threading.Tasks;

namespace Auth.API.Interfaces.Services
{
    /// <summary>
    /// City and township lookups in the delivery service.
    /// </summary>
    public interface IDeliveryServices
    {
        Task<string> GetCityName(string token, int cityId);
        Task<string> GetTownshipName(string token, int townshipId);
        Task<bool> IsCityMatchTownship(int cityId, int townshipId, string token);
    }
}
