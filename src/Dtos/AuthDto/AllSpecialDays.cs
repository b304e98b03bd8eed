/*
 * Wraps one SpecialDays value in an Items property, not a list.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class AllSpecialDays
    {
        public SpecialDays Items { get; set; }
    }
}
