/*
 * Code sending limits of one application: a daily limit, a minute duration and an active flag.
 */
using System;

namespace Auth.API.Dtos.AuthDto
{
    public class GetSendingCodeLimitationResponse
    {
        public int Id { get; set; }
        public int ApplicationConfigId { get; set; }
        public int DuationMinute { get; set; }
        public bool IsActive { get; set; }
        public int LimitPerDay { get; set; }
    }
}
