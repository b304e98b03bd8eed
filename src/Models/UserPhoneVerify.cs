/*
 * Plain data holder: a PhoneNo for a UserId with an IsVerified flag and who created it and when.
 */
using System;

namespace Auth.API.Models
{
    public class UserPhoneVerify
    {
        public int Id { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsVerified { get; set; }
        public string PhoneNo { get; set; }
        public int UserId { get; set; }
    }
}
