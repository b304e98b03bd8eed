/*
 * Holds a user's id, name, email and optional birthday, a flag for Viber on their phone number,
 * and their special days.
 */
using System;
using System.Collections.Generic;

namespace Auth.API.Dtos.AuthDto
{
    public class UserDetail
    {
        public DateTime? Birthday { get; set; }
        public string Email { get; set; }
        public bool HasViberWithPhoneNo { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public List<SpecialDaysOfUser> specialDays { get; set; }
    }
}
