/*
 * Plain data holder: for one ApplicationConfigId and SendingActionTypeId, independent IsSendEmail
 * and IsSendSMS flags plus IsActive, with creator fields and nullable update fields that stay null
 * until set.
 */
using System;

namespace Auth.API.Models
{
    public class SendingSetting
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsActive { get; set; }
        public bool IsSendEmail { get; set; }
        public bool IsSendSMS { get; set; }
        public int SendingActionTypeId { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
