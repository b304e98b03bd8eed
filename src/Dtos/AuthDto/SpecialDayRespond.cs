/*
 * Describes one special day of a user, including that user's id and name.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class SpecialDayRespond
    {
        public string Description { get; set; }
        public DateTime? SpecialDate { get; set; }
        public int SpecialDayID { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
    }
}
