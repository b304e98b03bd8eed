/*
 * Special day query for a user with an Action code, string FromDate and ToDate, an optional
 * StartDate and a SpecialDayFilter.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSpecialDayRequest
    {
        public int Action { get; set; }
        public string FromDate { get; set; }
        public SpecialDayFilter SpecialDayFilter { get; set; }
        public DateTime? StartDate { get; set; }
        public string ToDate { get; set; }
        public int UserID { get; set; }
    }
}
