/*
 * Describes a special day by its id, date and description.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SpecialDays
    {
        public string Description { get; set; }
        public DateTime SpecialDay { get; set; }
        public int SpecialDayID { get; set; }
    }
}
