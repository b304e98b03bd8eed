/*
 * One calendar date as a string, an IsToday flag and the special days on it.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class Dates
    {
        public string Date { get; set; }
        public bool IsToday { get; set; }
        public List<SpecialDayRespond> SpecialDays { get; set; }
    }
}
