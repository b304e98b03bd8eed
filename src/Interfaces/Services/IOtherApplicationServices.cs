/*
 * Declares calls to another service per application config: last active data, activity logs, role
 * authorization settings, push notifications to sellers, and payment methods for a footer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Auth.API.Dtos;
using Auth.API.Dtos.AuthDto;

namespace Auth.API.Interfaces.Services
{
    /// <summary>
    /// Calls to the core backend of an application config.
    /// </summary>
    public interface IOtherApplicationServices
    {
        Task<string> GetLastActiveByUserId(int userId, string token, int applicationConfigId);
        Task<List<OrderUserByLastActiveUser>> OrderUserByLastActive(OrderUserByLastActiveRequest req, string token, int applicationConfigId);
        Task<ResponseStatus> AddOnlineActivitylog(AddOnlineActivitylogRequest req, string token);
        Task<List<AuthSetting>> GetAuthSettingListByRoleId(string token, int applicationConfigId);
        Task<ResponseStatus> UpdateRoleAuthentication(RoleAuthenticationRequest request, string token, int applicationConfigId);
        /// <summary>
        /// Answers whether the token's user may run the named action of the named module.
        /// </summary>
        Task<bool> IsAuthorizedUser(string moduleName, string actionName, string token, int applicationConfigId);
        /// <summary>
        /// This is the only member here without a token parameter.
        /// </summary>
        Task<ResponseStatus> CreatePushNotificationToSellers(CreatePushNotificationListRequest req, int applicationConfigId);
        /// <summary>
        /// Takes only an ApplicationRequest, with no token or separate config id.
        /// </summary>
        Task<GetpaymentMethodsForFooterResponse> GetPaymentMethodsForFooter(ApplicationRequest request);
    }
}
