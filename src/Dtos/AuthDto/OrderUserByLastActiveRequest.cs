/*
 * Holds one page request, a page number and size, over a list of users with their last active
 * dates.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class OrderUserByLastActiveRequest
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public List<OrderUserByLastActiveUser> Users { get; set; }
    }
}
