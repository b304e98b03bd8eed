/*
 * Plain data holder: a SpecialDate with Description for a UserId in one ApplicationConfigId;
 * SpecialDate is a required DateTime, while UpdatedBy and UpdatedDate are nullable and stay null
 * until an update.
 */
using System;

namespace Auth.API.Models
{
    public class UserSpecialDay
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public DateTime SpecialDate { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int UserId { get; set; }
    }
}
