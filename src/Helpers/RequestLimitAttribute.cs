/*
 * Counts calls per client in IMemoryCache under a key built from the attribute name, the action
 * and the caller's IP. It also short-circuits the action with a 429 result once the count passes
 * the limit.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Auth.API.Helpers
{
    /// <summary>
    /// Lets one client IP call the action NoOfRequest times within Seconds; further calls in that
    /// window are answered with 429.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RequestLimitAttribute : ActionFilterAttribute
    {
        public string Name { get; }
        /// <summary>
        /// With both defaults left at 1, each IP may make one call per second.
        /// </summary>
        public int NoOfRequest { get; set; } = 1;
        public int Seconds { get; set; } = 1;

        public RequestLimitAttribute(string name)
        {
            Name = name;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var cache = context.HttpContext.RequestServices.GetRequiredService<IMemoryCache>();
            // Because the action's display name is part of the key, two actions that share a Name
            // still keep separate counters. A null remote address adds nothing to the key, so
            // every such caller shares one counter.
            var key = Name + "-" + context.ActionDescriptor.DisplayName + "-" + context.HttpContext.Connection.RemoteIpAddress;
            // Locks on the shared cache so that the read and increment of a counter are not
            // interleaved between concurrent requests.
            lock (cache)
            {
                // The factory runs only when the key is missing. Expiry is therefore set once, and
                // the window is fixed from the first call rather than renewed. The int[1] is a
                // reference, so count[0]++ updates the cached counter without storing it again.
                var count = cache.GetOrCreate(key, entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(Seconds);
                    return new int[1];
                });
                // Example with NoOfRequest 3 and Seconds 60: calls 1 to 3 pass, and the 4th gets a
                // 429 until the entry expires. Rejected calls still raise the count, and setting
                // Result stops the action from running.
                if (++count[0] > NoOfRequest)
                    context.Result = new ContentResult { StatusCode = StatusCodes.Status429TooManyRequests, Content = "Too many requests." };
            }
        }
    }
}
