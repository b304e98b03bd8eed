/*
 * Special days between StartDate and EndDate, both as a flat list and grouped under each Dates
 * entry.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSpecialDayRespond
    {
        public List<Dates> Dates { get; set; }
        public DateTime EndDate { get; set; }
        public List<SpecialDays> SpecialDates { get; set; }
        public DateTime StartDate { get; set; }
    }
}
