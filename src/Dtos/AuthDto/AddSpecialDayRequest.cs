/*
 * Request carrying a list of SpecialDays for the user given by UserID.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class AddSpecialDayRequest
    {
        public List<SpecialDays> Items { get; set; }
        public int UserID { get; set; }
    }
}
