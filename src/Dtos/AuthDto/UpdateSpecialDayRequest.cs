/*
 * Changes the date and description of the special day with this id.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class UpdateSpecialDayRequest
    {
        public string Description { get; set; }
        public DateTime SpecialDate { get; set; }
        public int SpecialDayID { get; set; }
    }
}
