/*
 * Paged, filtered user query; OrderBy is an int, and unset 0 matches no GetUsersOrderBy value.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetUsersRequest
    {
        public int OrderBy { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public UsersFilter UsersFilter { get; set; }
    }
}
