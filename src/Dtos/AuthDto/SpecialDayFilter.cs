/*
 * Filters special days by an optional date and a user name.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SpecialDayFilter
    {
        public DateTime? Date { get; set; }
        public string UserName { get; set; }
    }
}
