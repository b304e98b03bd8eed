/*
 * Plain data holder: a Code string for a UserId with creator fields, an IsDeleted flag and
 * nullable update fields that stay null until set.
 */
using System;

namespace Auth.API.Models
{
    public class UserVerificationCode
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int UserId { get; set; }
    }
}
