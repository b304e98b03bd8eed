using System.Security.Claims;
using log4net;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Auth.API.Helpers
{
    /// <summary>
    /// Service filter that logs who calls which action, then lets the action run.
    /// </summary>
    public class ActionActivity : IActionFilter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ActionActivity));

        public void OnActionExecuting(ActionExecutingContext context)
        {
            var userId = context.HttpContext.User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? "anonymous";
            log.Info($"User {userId} calls {context.ActionDescriptor.DisplayName}");
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
