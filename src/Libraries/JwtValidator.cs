/*
 * Reads the user id from the request's NameIdentifier claim and loads that user's row.
 */
using System.Linq;
using System.Security.Claims;
using Auth.API.Context;
using Auth.API.Models;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Libraries
{
    /// <summary>
    /// Finds the user that the request's bearer token names.
    /// </summary>
    public static class JwtValidator
    {
        public static User GetUserByHeader(IHttpContextAccessor httpContextAccessor, AuthContext context)
        {
            // Fails if the claim is absent or not an integer.
            var userId = int.Parse(httpContextAccessor.HttpContext.User.FindFirst(ClaimTypes.NameIdentifier).Value);
            // Single throws unless exactly one user has this id.
            return context.User.Single(x => x.Id == userId);
        }
    }
}
