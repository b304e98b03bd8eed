/*
 * Page number and size for listing user delete reasons.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUserDeleteReasonsRequest
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
