/*
 * Paged user lookup by ids passed in one string, with a flag to show all users.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetMultiUserRequest
    {
        public int ApplicationConfigId { get; set; }
        public string Ids { get; set; }
        public bool IsShowAllUser { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
