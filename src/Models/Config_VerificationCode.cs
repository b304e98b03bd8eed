/*
 * Plain data holder with no logic: Id and ApplicationConfigId, with DuationMinute, LimitPerDay and
 * an IsActive flag.
 */
using System;

namespace Auth.API.Models
{
    public class Config_VerificationCode
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int DuationMinute { get; set; }
        public bool IsActive { get; set; }
        public int LimitPerDay { get; set; }
    }
}
